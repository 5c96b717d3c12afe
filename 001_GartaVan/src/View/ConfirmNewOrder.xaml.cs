using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmNewOrder : ContentPage
    {
        ConfirmNewOrderViewModel viewModel;

        public ConfirmNewOrder (ConfirmNewOrderViewModel viewModel)
        {		
			NavigationPage.SetBackButtonTitle(this, "");
			// Must run before the branding block, because named elements such as logoImage stay
			// null until InitializeComponent.
			InitializeComponent ();
			this.viewModel = viewModel;
			BindingContext = this.viewModel;

            // newOrderBtn is the cancel button; these local values override its ErrorColor and
            // ButtonCommon settings.
            if (BuildConfig.AppName == "Demo Cab Co")
            {
                this.logoImage.IsVisible = false;
                this.newOrderBtn.TextColor = Color.Black;
                this.newOrderBtn.BackgroundColor = Color.Yellow;
                this.newOrderBtn2.TextColor = Color.Black;
                this.newOrderBtn2.BackgroundColor = Color.Yellow;
                this.newOrderBtn.WidthRequest = 300;
                this.newOrderBtn2.WidthRequest = 300;
                this.newOrderBtn.CornerRadius = 15;
                this.newOrderBtn2.CornerRadius = 15;
            }

        }
	}
}
