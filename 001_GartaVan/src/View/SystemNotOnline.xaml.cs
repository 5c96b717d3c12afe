/*
 * Content page that loads its XAML layout and binds it to a view model passed in by the caller.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class SystemNotOnline : ContentPage
    {
        public SystemNotOnline(SystemNotOnlineViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            // Set after InitializeComponent so the XAML bindings resolve against this view model.
            BindingContext = viewModel;
        }
    }
}
