/*
 * Shows a confirmation page over the view model it is given, sets that model as its binding
 * context and mirrors its busy flag; one build gets a hidden logo and a restyled confirm button.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class Confirmation : ContentPage
    {
        private readonly RegisterationViewModel viewModel;

        public Confirmation(RegisterationViewModel viewModel)
        {
            // Pages pushed on top of this one show a back button with no title.
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();

            this.viewModel = viewModel;
            this.BindingContext = this.viewModel;

            // Page busy state follows the view model's IsBusy property.
            this.SetBinding(IsBusyProperty, "IsBusy");

            // Only builds whose app name equals this exact string get this styling.
            if (BuildConfig.AppName == "Lahden Jalretec")
            {
                this.logoImage.IsVisible = false;
                this.confirmButton.BackgroundColor = Color.Yellow;
                this.confirmButton.CornerRadius = 15;
                this.confirmButton.TextColor = Color.Black;
                this.confirmButton.WidthRequest = 300;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves hardware back navigation to the default handling instead of
            // blocking it.
            return false;
        }
    }
}
