/*
 * Code-behind for a reusable Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChoosePaymentTemplate : Xamarin.Forms.ContentView
    {
        public ChoosePaymentTemplate()
        {
            // Builds the elements declared in the XAML, so named children exist only after this
            // call.
            InitializeComponent();
        }
    }
}
