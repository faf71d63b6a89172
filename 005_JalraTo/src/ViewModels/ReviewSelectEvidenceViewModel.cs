using System.Collections.Generic;
using Meldaro.Models.Database;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the user choose existing evidence to link to a review or a review form control; sends the
    /// chosen evidence to the screen that opened it.
    /// </summary>
    public class ReviewSelectEvidenceViewModel : SelectEvidenceViewModel
    {
        protected override void Send(List<Evidence> evidences)
        {
            MessagingCenter.Send(this, _appStateHolder.EvidenceViewActive == EvidenceViewActive.ReviewCDFAttachment
                ? "UpdateReviewCDFSelectAttachmentLinkMessage" : "UpdateReviewSelectAttachmentLinkMessage", evidences);
        }
    }
}
