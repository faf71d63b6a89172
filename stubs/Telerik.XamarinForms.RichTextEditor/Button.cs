// Stand-in for Telerik UI for Xamarin's input button (not served): a Xamarin.Forms button.
namespace Telerik.XamarinForms.Input
{
    public class Button : Xamarin.Forms.Button
    {
    }
}
