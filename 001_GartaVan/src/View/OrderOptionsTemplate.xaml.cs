/*
 * Code-behind for a reusable view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderOptionsTemplate : ContentView
    {
        public OrderOptionsTemplate()
        {
            // Builds the child elements declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
