using System.Collections.ObjectModel;
using Meldaro.Models.Database;

namespace Meldaro.Models.Models
{
    /// <summary>
    /// Whether a method is assessed through a written question form, and the forms it offers.
    /// </summary>
    public class WrittenQuestionFormsSettings
    {
        public bool UseWrittenFormAssessment { get; set; }

        public ObservableCollection<WrittenQuestionForm> WrittenQuestionForms { get; set; }
    }
}
