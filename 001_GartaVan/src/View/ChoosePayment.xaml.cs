/*
 * Lists payment instruments bound to the shared order view model; picking one records it in the
 * order state service and pops back to the previous page.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
    public partial class ChoosePayment : ContentPage
    {
        private readonly OrderViewModel viewModel;
        public ChoosePayment(OrderViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = viewModel;
            this.SetBinding(TitleProperty, "Title");
            paymentinstrumentList.ItemSelected += async (sender, args) =>
            {
                // Clearing the selection below fires ItemSelected again with a null item, which
                // this check ignores.
                if (args.SelectedItem != null)
                {
                    viewModel.OrderStateService.SelectedPaymentInstrument = args.SelectedItem as Model.PaymentInstrument;
                    // Deselecting lets the same instrument be chosen again later.
                    paymentinstrumentList.SelectedItem = null;
                    await Navigation.PopAsync();
                }
            };
        }
    }
}
