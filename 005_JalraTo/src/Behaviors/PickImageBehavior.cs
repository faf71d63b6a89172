using System.IO;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalraTo.Behaviors
{
    /// <summary>
    /// Lets the user put a picture into a rich text editor: when the editor asks for one, the file
    /// picker opens and the chosen picture goes into the text.
    /// </summary>
    public class PickImageBehavior : Behavior<RadRichTextEditor>
    {
        protected override void OnAttachedTo(RadRichTextEditor editor)
        {
            base.OnAttachedTo(editor);
            editor.PickImage += OnPickImage;
        }

        protected override void OnDetachingFrom(RadRichTextEditor editor)
        {
            editor.PickImage -= OnPickImage;
            base.OnDetachingFrom(editor);
        }

        private async void OnPickImage(object sender, PickImageEventArgs e)
        {
            var file = await FilePicker.PickAsync();
            if (file == null)
            {
                e.Cancel();
                return;
            }

            var type = Path.GetExtension(file.FileName).ToLowerInvariant() == ".png" ? RichTextImageType.Png : RichTextImageType.Jpeg;
            using (var stream = await file.OpenReadAsync())
            {
                e.Accept(RichTextImageSource.FromStream(stream, type));
            }
        }
    }
}
