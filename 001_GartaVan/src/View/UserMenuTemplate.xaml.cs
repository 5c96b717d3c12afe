/*
 * Code-behind for a ContentView whose content comes from paired XAML markup.
 */
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class UserMenuTemplate : ContentView
    {
        public UserMenuTemplate()
        {
            // Builds the XAML-defined children; named elements are unset before this runs.
            InitializeComponent();
        }
    }
}
