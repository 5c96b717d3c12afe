/*
 * Shows a booking confirmation page bound to its view model, taking its title from the model's
 * Title and restyling buttons for one app build.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class OrderBookedConfirmation : ContentPage
    {
        private readonly OrderBookedConfirmationViewModel viewModel;
        public OrderBookedConfirmation(OrderBookedConfirmationViewModel viewModel)
        {
            // An empty string here clears the back button text on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, "");

            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;
            this.SetBinding(TitleProperty, "Title");

            // Only this app name gets black, rounded buttons with yellow text; other builds keep
            // their default button styles.
            if (BuildConfig.AppName == "Harbor Cabs") // For this modification, change button styles
            {
                newOrderBtn.BackgroundColor = Color.Black;
                cancelBtn.BackgroundColor = Color.Black;

                newOrderBtn.CornerRadius = 15;
                cancelBtn.CornerRadius = 15;

                cancelBtn.TextColor = Color.Yellow;
                newOrderBtn.TextColor = Color.Yellow;
            }
        }

        public OrderBookedConfirmationViewModel ViewModel => viewModel;

        /// <summary>
        /// Returning true swallows the hardware back button, so the user cannot leave this page
        /// that way.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
