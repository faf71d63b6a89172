using System;
using Telerik.XamarinForms.RichTextEditor;

namespace JalraTo.Shared
{
    public static class EditBlockerExtensions
    {
        /// <summary>
        /// Runs the handler when the blocker over a locked editor is tapped.
        /// </summary>
        public static void AddEventHandlerToEditBlocker(this EditBlocker editBlocker, EventHandler<TapEventArgs> handler)
        {
            editBlocker.Tapped += handler;
        }
    }
}
