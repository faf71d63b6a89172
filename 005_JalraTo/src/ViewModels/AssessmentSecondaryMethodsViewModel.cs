using System.Collections.Generic;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lets the assessor choose the draft assessment's secondary methods; sends "RefreshAssessmentUI"
    /// when they change.
    /// </summary>
    public class AssessmentSecondaryMethodsViewModel : AssessmentMethodsViewModel
    {
        public AssessmentSecondaryMethodsViewModel()
            : base("Secondary Methods", methods => methods.GetSecondaryMethods(), assessment => assessment.SecondaryMethods)
        {
        }

        protected override void Store(List<int> methodIds)
        {
            _assessment.SecondaryMethods = methodIds;
        }

        protected override void Send()
        {
            MessagingCenter.Send(this, "RefreshAssessmentUI", _assessment);
        }
    }
}
