/*
 * Registration page that takes its view model from the constructor, binds the page to it, mirrors
 * its busy flag onto the page and restyles the settings button for one build.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
	public partial class RegisterPage : ContentPage
	{
		private readonly RegisterationViewModel viewModel;

		public RegisterPage(RegisterationViewModel viewModel)
		{
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();

			this.viewModel = viewModel;

            BindingContext = viewModel;

            // Page.IsBusy follows the view model's IsBusy through this binding.
            this.SetBinding(Page.IsBusyProperty, nameof(RegisterationViewModel.IsBusy));

            // Only one app name gets the yellow, rounded, widened button and a hidden logo.
            if (BuildConfig.AppName == "Northside Cabs")
            {
                gotoSettingsButton.TextColor = Color.Black;
                gotoSettingsButton.BackgroundColor = Color.Yellow;
                gotoSettingsButton.CornerRadius = 15;
                logoImage.IsVisible = false;
                gotoSettingsButton.WidthRequest = 300;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so it does not leave this page.
            return true;
        }

	}
}
