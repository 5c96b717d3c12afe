/*
 * Builds a settings page whose XAML bindings resolve against the registration view model passed
 * in, then restyles controls by the build's app name. Only two names get custom colors; any other
 * keeps the XAML defaults.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GartaVan.ViewModel;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        readonly RegisterationViewModel viewModel;

        public Settings(RegisterationViewModel viewModel)
        {
            // disable the back button title for child pages...in this case the Settings page
            NavigationPage.SetBackButtonTitle(this, "");

            // Must run before the named controls below are touched, since it creates them from the
            // XAML.
            InitializeComponent();

            this.viewModel = viewModel;
            this.BindingContext = viewModel;

            // Exact, case-sensitive comparison, so any other spelling falls through to the
            // defaults.
            if (BuildConfig.AppName == "Northbay Cabs")
            {
                logoImage.IsVisible = false;

                driverSwitch.OnColor = Color.Yellow;
                driverSwitch.ThumbColor = Color.White;

                receiptEmailSwitch.OnColor = Color.Yellow;
                receiptEmailSwitch.ThumbColor = Color.White;

                registerButton.CornerRadius = 15;
                registerButton.BackgroundColor = Color.Yellow;
                registerButton.TextColor = Color.Black;

                registerButton.WidthRequest = 300;
            }
            else if (BuildConfig.AppName == "Fjordline Taxi")
            {
                driverSwitch.OnColor = Color.Red;
                driverSwitch.ThumbColor = Color.LightGray;
                // This runs after BindingContext is set, so both switches show on whatever their
                // initial bound values were.
                driverSwitch.IsToggled = true;
    
                receiptEmailSwitch.OnColor = Color.Red;
                receiptEmailSwitch.ThumbColor = Color.LightGray;
                receiptEmailSwitch.IsToggled = true;
            }
        }
    }
}
