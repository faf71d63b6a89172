// Stand-in for Telerik UI for Xamarin's rich text editor (not served): the editor holds the HTML
// document its source gives and hands it back as HTML.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telerik.XamarinForms.RichTextEditor
{
    public class RadRichTextEditor : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(RichTextSource), typeof(RadRichTextEditor));

        public RichTextSource Source
        {
            get => (RichTextSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// The document as HTML; empty when there is no source.
        /// </summary>
        public Task<string> GetHtmlAsync()
        {
            return Task.FromResult(Source?.Html ?? string.Empty);
        }
    }

    public class RichTextSource
    {
        internal string Html { get; private set; }

        public static RichTextSource FromString(string html)
        {
            return new RichTextSource { Html = html };
        }

        public static implicit operator RichTextSource(string html) => FromString(html);
    }
}
