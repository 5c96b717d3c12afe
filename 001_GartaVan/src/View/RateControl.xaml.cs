/*
 * Code-behind for a XAML content view compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RateControl : ContentView
	{
		public RateControl()
		{
			// Builds the elements declared in the XAML.
			InitializeComponent();
		}
	}
}
