/*
 * Shows a Xamarin.Forms page for a ShareViewModel. It uses the view model as its binding context,
 * ties the page's busy state, icon and title to it, and restyles some named elements for one app
 * build.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class Share : ContentPage
    {
        private readonly ShareViewModel viewModel;

        public Share(ShareViewModel viewModel)
        {
            // An empty string sets the back-button text on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = viewModel;

            // These string paths resolve against the BindingContext assigned just above.
            this.SetBinding(IsBusyProperty, "IsBusy");
            this.SetBinding(IconProperty, "Icon");
            this.SetBinding(TitleProperty, "Title");

            // Runs after InitializeComponent because the named elements exist only then. It
            // overrides the XAML defaults for the DorvoVan build.
            if (BuildConfig.AppName == "DorvoVan")
            {
                logoImage.IsVisible = false;
                infoLabel.TextColor = Color.White;
                backgroundImage.Source = "order_cancelled_bg.png";
                shareButton.WidthRequest = 300;
                shareButton.BackgroundColor = Color.Yellow;
                shareButton.TextColor = Color.Black;
            }
        }
    }
}
