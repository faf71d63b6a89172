using System.Collections.Generic;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the assessor choose the draft assessment's support methods; sends "RefreshAssessmentUI"
    /// when they change.
    /// </summary>
    public class AssessmentSupportMethodsViewModel : AssessmentMethodsViewModel
    {
        public AssessmentSupportMethodsViewModel()
            : base("Support Methods", methods => methods.GetSupportMethods(), assessment => assessment.SupportMethods)
        {
        }

        protected override void Store(List<int> methodIds)
        {
            _assessment.SupportMethods = methodIds;
        }

        protected override void Send()
        {
            MessagingCenter.Send(this, "RefreshAssessmentUI", _assessment);
        }
    }
}
