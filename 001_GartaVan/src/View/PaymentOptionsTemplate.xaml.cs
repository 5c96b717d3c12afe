/*
 * Code-behind for a reusable Xamarin.Forms view whose layout comes from XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentOptionsTemplate : ContentView
    {
        public PaymentOptionsTemplate()
        {
            // Builds the XAML layout; any elements it names stay null until this runs.
            InitializeComponent();
        }
    }
}
