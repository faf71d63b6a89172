namespace JalraTo.ViewModels
{
    /// <summary>
    /// The learner's evidence gallery: photos, videos, audio and files to filter, add, open and upload.
    /// </summary>
    public class EvidenceGalleryViewModel : BaseViewModel
    {
    }
}
