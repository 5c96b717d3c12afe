/*
 * Code-behind for a Xamarin.Forms content view whose layout is defined in XAML.
 */
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class NotificationTemplate : ContentView
    {
        public NotificationTemplate()
        {
            // Builds the XAML-declared content; named elements are only usable after this call.
            InitializeComponent();
        }
    }
}
