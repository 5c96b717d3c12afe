/*
 * Code-behind for a compiled-XAML view; the constructor only loads its markup-defined controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CancelOrderBtn : ContentView
	{
		public CancelOrderBtn()
		{
			InitializeComponent();
		}
	}
}
