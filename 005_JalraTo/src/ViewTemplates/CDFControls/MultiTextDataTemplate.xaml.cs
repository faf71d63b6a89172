/*
 * Declares a partial DataTemplate subclass whose parameterless constructor runs no code of its
 * own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates.CDFControls
{
    public partial class MultiTextDataTemplate : DataTemplate
	{
		public MultiTextDataTemplate ()
		{
		}
	}
}
