#pragma warning disable 1591

namespace MediaManager.Forms
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.0.26")]
	public partial class Resource
	{
		public partial class Style
		{
			Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
