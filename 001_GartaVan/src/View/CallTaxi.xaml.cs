/*
 * Sets the injected view model as the page's binding context, binds the page title to its Title
 * property and swallows the hardware back button.
 */
using Autofac;
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    public partial class CallTaxi : ContentPage
    {
        private readonly CallTaxiViewModel viewModel;

        public CallTaxi(CallTaxiViewModel viewModel)
        {
            // An empty back-button title makes pages pushed on top of this one show no text beside
            // their back arrow.
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();


            this.viewModel = viewModel;

            BindingContext = this.viewModel;

            this.SetBinding(Page.TitleProperty, nameof(viewModel.Title));
        }

        public CallTaxiViewModel ViewModel => this.viewModel;

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the system back button never
            // leaves this page.
            return true;
        }

    }
}
