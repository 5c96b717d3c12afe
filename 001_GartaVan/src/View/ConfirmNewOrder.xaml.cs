/*
 * Code-behind for a page that binds its XAML to a view model supplied by the caller, and restyles
 * its buttons and hides its logo for one app build.
 */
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
			// An empty title makes the back button on pages pushed from this one show no text.
			NavigationPage.SetBackButtonTitle(this, "");
			InitializeComponent ();
			this.viewModel = viewModel;
			// The XAML bindings resolve against this caller-supplied view model.
			BindingContext = this.viewModel;

            // These local values override cancelBtn's ErrorColor and the ButtonCommon settings.
            if (BuildConfig.AppName == "Demo Cab Co")
            {
                // This must come after InitializeComponent, which creates the named elements.
                this.logoImage.IsVisible = false;
                this.cancelBtn.TextColor = Color.Black;
                this.cancelBtn.BackgroundColor = Color.Yellow;
                this.newOrderBtn.TextColor = Color.Black;
                this.newOrderBtn.BackgroundColor = Color.Yellow;
                this.cancelBtn.WidthRequest = 300;
                this.newOrderBtn.WidthRequest = 300;
                this.cancelBtn.CornerRadius = 15;
                this.newOrderBtn.CornerRadius = 15;
            }

        }
	}
}
