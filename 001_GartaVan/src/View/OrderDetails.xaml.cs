/*
 * Shows order details by taking its view model in the constructor, making it the binding context,
 * and tying the page's busy state and title to that view model.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class OrderDetails : ContentPage
    {
        OrderDetailsViewModel _viewModel;
        public OrderDetailsViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // Skips an unchanged view model so no needless change notice is raised.
                if (Equals(_viewModel, value))
                {
                    return;
                }

                _viewModel = value;
                OnPropertyChanged();
            }
        }

        public OrderDetails(OrderDetailsViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();

            ViewModel = viewModel;
            BindingContext = ViewModel;

            // Paths resolve against the BindingContext set just above.
            this.SetBinding(IsBusyProperty, nameof(ViewModel.IsBusy));
            this.SetBinding(TitleProperty, nameof(ViewModel.Title));
        }
    }
}
