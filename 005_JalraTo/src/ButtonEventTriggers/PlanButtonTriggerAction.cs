using Xamarin.Forms;

namespace JalraTo.ButtonEventTriggers
{
    /// <summary>
    /// Colours a plan list tab button as it is pressed, released or clicked.
    /// </summary>
    public class PlanButtonTriggerAction : TriggerAction<Button>
    {
        public Color BackgroundColor { get; set; }

        public Color TextColor { get; set; }

        protected override void Invoke(Button sender)
        {
            sender.BackgroundColor = BackgroundColor;
            sender.TextColor = TextColor;
        }
    }
}
