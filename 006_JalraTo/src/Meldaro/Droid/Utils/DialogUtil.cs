/*
 * Builds Android AlertDialogs from a title, a message and button labels using the fluent Builder.
 * Confirm, Delete and Warning only create the dialog and return it, leaving the caller to call
 * Show. Notification builds a Warning and shows it itself.
 */
using System;
using Android.App;
using Android.Content;

namespace Meldaro.Droid.Utils
{
    public sealed class DialogUtil
    {
        /// <summary>
        /// The negative button's handler does nothing, so tapping it only closes the dialog through
        /// the default button behaviour.
        /// </summary>
        public static AlertDialog Confirm(
            Context context,
            string title,
            string message,
            string positiveText,
            string negativeText,
            EventHandler<DialogClickEventArgs> successCallback)
            => new AlertDialog
               .Builder(context)
               .SetTitle(title)
               .SetMessage(message)
               .SetPositiveButton(positiveText, successCallback)
               .SetNegativeButton(negativeText, (s, a) => { return; })
               .Create();

        /// <summary>
        /// Same as the other Confirm, but lets the caller react to the negative button too.
        /// </summary>
        public static AlertDialog Confirm(
            Context context,
            string title,
            string message,
            string positiveText,
            string negativeText,
            EventHandler<DialogClickEventArgs> successCallback,
            EventHandler<DialogClickEventArgs> negativeCallback)
            => new AlertDialog
               .Builder(context)
               .SetTitle(title)
               .SetMessage(message)
               .SetPositiveButton(positiveText, successCallback)
               .SetNegativeButton(negativeText, negativeCallback)
               .Create();

        /// <summary>
        /// Built exactly like the single-callback Confirm; only the name differs.
        /// </summary>
        public static AlertDialog Delete(
            Context context,
            string title,
            string message,
            string positiveText,
            string negativeText,
            EventHandler<DialogClickEventArgs> successCallback)
            => new AlertDialog
               .Builder(context)
               .SetTitle(title)
               .SetMessage(message)
               .SetPositiveButton(positiveText, successCallback)
               .SetNegativeButton(negativeText, (s, a) => { return; })
               .Create();

        /// <summary>
        /// Has a single positive button; a null callback leaves that button just dismissing the
        /// dialog.
        /// </summary>
        public static AlertDialog Warning(
            Context context,
            string title,
            string message,
            string buttonText,
            EventHandler<DialogClickEventArgs> successCallback)
            => new AlertDialog
               .Builder(context)
               .SetTitle(title)
               .SetMessage(message)
               .SetPositiveButton(buttonText, successCallback)
               .Create();


        /// <summary>
        /// Passes a null callback, so the one button only closes the notice.
        /// </summary>
        public static void Notification(
            Context context,
            string title,
            string message,
            string buttonText)
        {
            using (var notice = Warning(context, title, message, buttonText, null))
            {
                notice.Show();
            }
        }
    }
}
