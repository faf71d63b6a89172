/*
 * On Android, switches the whole app window to resize when the soft keyboard opens while this
 * editor has a parent, and restores the earlier mode once it is detached.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RichTextEditorView : ContentView
	{
        /// <summary>
        /// Unspecified means no mode has been captured yet.
        /// </summary>
        WindowSoftInputModeAdjust lastInputMode = WindowSoftInputModeAdjust.Unspecified;

        public RichTextEditorView ()
		{
			InitializeComponent ();
		}

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Device.RuntimePlatform == Device.Android)
            {
                if (Parent != null)
                {
                    // Captures only once, so attaching again later does not save Resize, which
                    // this view itself set, as the mode to restore.
                    if (lastInputMode == WindowSoftInputModeAdjust.Unspecified)
                    {
                        lastInputMode = GetSoftInputMode();
                    }
                    SetSoftInputMode(WindowSoftInputModeAdjust.Resize);
                }
                else
                {
                    // A null Parent means the view was removed.
                    SetSoftInputMode(lastInputMode);
                }
            }
        }

        static WindowSoftInputModeAdjust GetSoftInputMode()
        {
            return Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.GetWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current);
        }

        static void SetSoftInputMode(WindowSoftInputModeAdjust inputMode)
        {
            // This setting is app-wide on the current Application, so it affects every page, not
            // just this view.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current, inputMode);
        }
    }
}
