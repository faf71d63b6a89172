using Xamarin.Forms;

namespace JalraTo.Controls
{
    /// <summary>
    /// The app's date picker; on the phone a renderer gives it the app's look.
    /// </summary>
    public class CustomDatePickerRenderer : DatePicker
    {
    }
}
