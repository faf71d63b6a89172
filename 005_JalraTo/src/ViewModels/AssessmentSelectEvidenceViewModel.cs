using System.Collections.Generic;
using Meldaro.Models.Database;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the user choose existing evidence to link to an assessment, a criterion or a plan task;
    /// sends the chosen evidence to the screen that opened it.
    /// </summary>
    public class AssessmentSelectEvidenceViewModel : SelectEvidenceViewModel
    {
        protected override void Send(List<Evidence> evidences)
        {
            switch (_appStateHolder.EvidenceViewActive)
            {
                case EvidenceViewActive.AssessmentCriteriaAttachment:
                    MessagingCenter.Send(this, "UpdateAssessmentSelectCriteriaAttachmentLinkMessage", evidences);
                    break;
                case EvidenceViewActive.PlanActivityTaskAttachment:
                    MessagingCenter.Send(this, "UpdatePlanSelectActivityTaskAttachmentLinkMessage", evidences);
                    break;
                case EvidenceViewActive.PlanAssessmentTaskAttachment:
                    MessagingCenter.Send(this, "UpdatePlanSelectAssessmentTaskAttachmentLinkMessage", evidences);
                    break;
                default:
                    MessagingCenter.Send(this, "UpdateAssessmentSelectAttachmentLinkMessage", evidences);
                    break;
            }
        }
    }
}
