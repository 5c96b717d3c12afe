/*
 * Code-behind for a settings page that binds to the view model its creator passes in, and restyles
 * some controls for one branded build.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserConfiguration : ContentPage
    {
        readonly UserConfigurationViewModel viewModel;

        public UserConfiguration(UserConfigurationViewModel viewModel)
        {
            // An empty back-button title means pages pushed from here show no text beside the back
            // arrow.
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = viewModel;
            // Binds the page title to the view model's Title property, so the header follows that
            // value.
            this.SetBinding(TitleProperty, "Title");

            // The restyling applies only when the app name matches this one brand; other builds
            // keep the controls' existing look.
            if (BuildConfig.AppName == "Riverside Cabs")
            {
                userConfigTitleText.TextColor = Color.Black;

                receiptSwitch.OnColor = Color.Black;
                receiptSwitch.ThumbColor = Color.White;
                phoneNrSwitch.ThumbColor = Color.White;
                phoneNrSwitch.OnColor = Color.Black;
                saveButton.CornerRadius = 15;
            }
        }
    }
}
