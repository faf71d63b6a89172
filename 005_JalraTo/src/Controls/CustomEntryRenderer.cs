using Xamarin.Forms;

namespace JalraTo.Controls
{
    /// <summary>
    /// The app's entry; on the phone a renderer gives it the app's look.
    /// </summary>
    public class CustomEntryRenderer : Entry
    {
    }
}
