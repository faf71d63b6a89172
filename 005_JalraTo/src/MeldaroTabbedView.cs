/*
 * Declares a tabbed page container that adds no tabs of its own.
 */
using Xamarin.Forms;

namespace JalraTo
{
    public class MeldaroTabbedView : TabbedPage
    {
        public MeldaroTabbedView()
        {
        }
    }
}
