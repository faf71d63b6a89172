using Xamarin.Forms;

namespace JalraTo.Controls
{
    /// <summary>
    /// The app's picker; on the phone a renderer gives it the app's look.
    /// </summary>
    public class CustomPickerRenderer : Picker
    {
    }
}
