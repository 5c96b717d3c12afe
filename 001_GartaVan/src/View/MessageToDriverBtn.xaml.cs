/*
 * Reusable Xamarin.Forms view whose content is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageToDriverBtn : ContentView
    {
        public MessageToDriverBtn()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
