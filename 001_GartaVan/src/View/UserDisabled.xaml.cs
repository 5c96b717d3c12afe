/*
 * A Xamarin.Forms page that loads its markup and binds it to a caller-supplied view model.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class UserDisabled : ContentPage
    {
        public UserDisabled(UserDisabledViewModel viewModel)
        {
            // An empty title here hides the back-button text on pages pushed above this one.
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
