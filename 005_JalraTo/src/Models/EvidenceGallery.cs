using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using JalraTo.Services.Interfaces;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Xamarin.Forms;

namespace JalraTo.Models
{
    /// <summary>
    /// One evidence tile of an attachments screen: a photo thumbnail (ImageSource) or a category
    /// icon (SvgImageSource); ShowOnline marks evidence already on the server. In the gallery a
    /// tile is opened with a short press and selected with a long one.
    /// </summary>
    public class EvidenceGallery : BindableModel
    {
        public Evidence Evidence { get; set; }

        public ImageSource ImageSource { get; set; }

        public SvgImageSource SvgImageSource { get; set; }

        public bool ShowPhoto { get; set; }

        public bool ShowIcon { get; set; }

        public bool ShowOnline { get; set; }

        public bool Available { get; set; }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public ICommand ShortPressCommand { get; set; }

        public ICommand LongPressCommand { get; set; }

        /// <summary>
        /// The evidence's tile: a photo shows itself, anything else its category's icon.
        /// </summary>
        public static EvidenceGallery Tile(Evidence evidence, IUtilityService utilityService)
        {
            var photo = evidence.MimeCategory == MimeCategory.Picture;
            return new EvidenceGallery
            {
                Evidence = evidence,
                ShowPhoto = photo,
                ShowIcon = !photo,
                ImageSource = photo ? utilityService.RetrieveImageFromLocation(evidence.Path, evidence.FileName) : null,
                SvgImageSource = photo ? null : SvgImageSource.FromResource(evidence.MimeCategory == MimeCategory.Audio ? "JalraTo.Resources.Svgs.thumbnail.audio.svg"
                    : evidence.MimeCategory == MimeCategory.Movie ? "JalraTo.Resources.Svgs.thumbnail.video.svg" : "JalraTo.Resources.Svgs.thumbnail.file.svg"),
                ShowOnline = evidence.ID > 0
            };
        }
    }
}
