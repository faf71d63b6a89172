/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using Xamarin.Forms;

namespace JalraTo
{
    class iOS
    {
        public iOS()
        {
        }
    }
   
}
