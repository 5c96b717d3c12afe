/*
 * Code-behind for a page whose XAML bindings resolve against the injected view model; the page
 * also exposes a store-redirect command property that notifies bindings when it is replaced.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using GartaVan.ViewModel;


namespace GartaVan.View
{
    public partial class ForceUpdate : ContentPage
    {
        public ForceUpdate(ForceUpdateViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            // Assigned after InitializeComponent, so bindings declared in the XAML resolve against
            // the view model.
            BindingContext = viewModel;
        }

        Command _redirectToStoreCommand;
        public Command RedirectToStoreCommand
        {
            get { return _redirectToStoreCommand; }
            set
            {
                // Reassigning the same command returns early, so no change notification is raised.
                if (Equals(_redirectToStoreCommand, value)) return;
                _redirectToStoreCommand = value;
                OnPropertyChanged(nameof(RedirectToStoreCommand));
            }
        }
    }
}
