/*
 * Shows a thank-you page bound to a ThankYouViewModel passed in by the caller, with its title
 * taken from the view model, a restyled layout for one build app name, and the hardware back
 * button blocked.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GartaVan.ViewModel;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ThankYou : ContentPage
	{
        private readonly ThankYouViewModel viewModel;

        public ThankYou(ThankYouViewModel viewModel)
		{
            // An empty title leaves no text beside the back arrow on pages pushed on top of this
            // one.
            NavigationPage.SetBackButtonTitle(this, "");

            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;

            this.SetBinding(TitleProperty, "Title");

            // The restyle runs after InitializeComponent because the named elements only exist
            // once the XAML has loaded.
            if (BuildConfig.AppName == "Lahden Jalretec")
            {
                logoImage.IsVisible = false;
                backgroundImage.Source = "order_cancelled_bg.png";
                thankYouBtn.WidthRequest = 300;
                thankYouBtn.BackgroundColor = Color.Yellow;
                thankYouBtn.TextColor = Color.Black;
            }
        }

        public ThankYouViewModel ViewModel
        {
            get => viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the hardware back button cannot leave
            // this page.
            return true;
        }
    }
}
