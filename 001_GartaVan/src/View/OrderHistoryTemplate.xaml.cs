/*
 * Reusable content view whose layout comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderHistoryTemplate : ContentView
	{
        public OrderHistoryTemplate ()
		{
			// Builds the child elements declared in the XAML.
			InitializeComponent ();
		}
	}
}
