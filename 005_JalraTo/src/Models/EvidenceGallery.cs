using FFImageLoading.Svg.Forms;
using Meldaro.Models.Database;
using Xamarin.Forms;

namespace JalraTo.Models
{
    /// <summary>
    /// One evidence tile of an attachments screen: a photo thumbnail (ImageSource) or a category
    /// icon (SvgImageSource); ShowOnline marks evidence already on the server.
    /// </summary>
    public class EvidenceGallery
    {
        public Evidence Evidence { get; set; }

        public ImageSource ImageSource { get; set; }

        public SvgImageSource SvgImageSource { get; set; }

        public bool ShowPhoto { get; set; }

        public bool ShowIcon { get; set; }

        public bool ShowOnline { get; set; }
    }
}
