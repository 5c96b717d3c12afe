/*
 * Code-behind for a Xamarin.Forms page whose payment instrument list hands taps and delete menu
 * actions to the view model it is given. After each tapped item is handled, the selection is
 * cleared so the same item can be tapped again.
 */
using System;
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class PaymentSettings : ContentPage
    {
        readonly PaymentSettingsViewModel viewModel;
        public PaymentSettings(PaymentSettingsViewModel viewModel)
        {
            // Blank title for the back button shown on pages pushed on top of this one.
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = this.viewModel;
            // Binds the page title to the view model's Title, which was set as BindingContext just
            // above.
            this.SetBinding(TitleProperty, "Title");
            if(BuildConfig.AppName == "Lahden Jalretec")
            {
                addCardBtn.CornerRadius = 15;
            }

            paymentinstrumentList.ItemSelected += async (sender, args) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with null, so that event
                // stops here.
                if (args.SelectedItem == null)
                {
                    return;
                }

                var item = args.SelectedItem as PaymentInstrumentExtended;
                await ViewModel.HandleSelectedPaymentInstrument(item);
                paymentinstrumentList.SelectedItem = null;
            };
        }
        void OnDelete(object sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            var data = menuItem.CommandParameter as PaymentInstrumentExtended;
            viewModel.Delete(data);
        }

        public PaymentSettingsViewModel ViewModel => viewModel;
    }
}
