/*
 * Shows a page bound to the AboutViewModel passed in, with the page title taken from it, and
 * restyles the page for one app-name build.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;


namespace GartaVan.View
{
    public partial class About : ContentPage
    {
        private readonly AboutViewModel viewModel;

        public About(AboutViewModel viewModel)
        {
            // An empty back-button title affects pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = this.viewModel;
            // The page title follows the view model's Title property.
            this.SetBinding(TitleProperty, "Title", BindingMode.Default, null, null);
            // That build hides the logo and gives the remove-account button its own colours,
            // rounded corners and width.
            if (BuildConfig.AppName == "Example Regional Cabs")
            {
                logoImage.IsVisible = false;
                removeAccountBtn.TextColor = Color.Black;
                removeAccountBtn.BackgroundColor = Color.Yellow;
                removeAccountBtn.CornerRadius = 15;
                removeAccountBtn.WidthRequest = 300;
            }
        }
    }
}
