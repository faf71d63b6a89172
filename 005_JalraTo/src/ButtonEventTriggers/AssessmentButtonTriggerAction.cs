using Xamarin.Forms;

namespace JalraTo.ButtonEventTriggers
{
    /// <summary>
    /// Colours a tab button of the assessment list as it is pressed, released or clicked.
    /// </summary>
    public class AssessmentButtonTriggerAction : TriggerAction<Button>
    {
        public Color BackgroundColor { get; set; }

        public Color TextColor { get; set; }

        protected override void Invoke(Button button)
        {
            button.BackgroundColor = BackgroundColor;
            button.TextColor = TextColor;
        }
    }
}
