/*
 * Shows a receipt page bound to the ReceiptViewModel passed into the constructor, with the page's
 * busy state and title following the view model's IsBusy and Title. While the view model's
 * CanGoToThankyouPage is true, the hardware back button is blocked.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class Receipt : ContentPage
    {
        private ReceiptViewModel _viewModel;

        public Receipt(ReceiptViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = ViewModel;
            this.SetBinding(IsBusyProperty, nameof(ViewModel.IsBusy));
            this.SetBinding(TitleProperty, nameof(ViewModel.Title));
        }

        public ReceiptViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                if (Equals(_viewModel, value))
                {
                    return;
                }
                _viewModel = value;
                OnPropertyChanged();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so no back navigation happens.
            // Returning false lets the default back behaviour run.
            if (ViewModel.CanGoToThankyouPage)
            {  
                return true;
            }
            return false;
        }
    }
}
