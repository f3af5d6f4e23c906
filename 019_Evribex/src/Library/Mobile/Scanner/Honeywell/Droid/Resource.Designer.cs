#pragma warning disable 1591

namespace Evribex.Library.Mobile.Scanner.Honeywell.Droid
{
	
	
	/// <summary>AAPT generated file to help with access to resources (OBSOLETE).</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		
		public partial class Style
		{
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
