/*
 * Code-behind for a compiled-XAML ContentView; its constructor only loads the markup-defined
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecentAddressItemTemplate : ContentView
    {
        public RecentAddressItemTemplate()
        {
            // Builds the controls declared in the paired XAML; without it the view stays empty.
            InitializeComponent();
        }
    }
}
