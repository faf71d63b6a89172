/*
 * Declares a partial ContentPage subclass, not a DataTemplate, whose parameterless constructor
 * runs no code of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.ViewTemplates.CDFControls
{
    public partial class SingleTextDataTemplate : ContentPage
	{
		public SingleTextDataTemplate ()
		{
		}
	}
}
