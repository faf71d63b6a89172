using Meldaro.Models.Database;

namespace JalraTo.Models
{
    /// <summary>
    /// A learning aim unit as offered by a unit picker.
    /// </summary>
    public class OutcomePicker
    {
        public LearningAimUnit LearningAimUnit { get; set; }

        public string PickerString { get; set; }
    }
}
