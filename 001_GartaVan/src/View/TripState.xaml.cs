/*
 * A compiled XAML page whose constructor only sets its back-button text and loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripState : ContentPage
    {
        public TripState()
        { 
           // Empty text hides this page's title on the back button of pages pushed after it.
           NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
           
        }
    }
}
