using Xamarin.Forms;

namespace JalraTo.ButtonEventTriggers
{
    /// <summary>
    /// Colours a review list tab button as it is pressed, released or clicked.
    /// </summary>
    public class ReviewButtonTriggerAction : TriggerAction<Button>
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
