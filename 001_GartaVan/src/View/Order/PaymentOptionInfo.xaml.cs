/*
 * Shows a page bound to a view model passed in by the caller, turns the title white for one app
 * build, and clears the list's selection after each tap.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GartaVan.ViewModel;

namespace GartaVan.View.Order
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentOptionInfo : ContentPage
    {
        public PaymentOptionInfoViewModel ViewModel { get; }

        public PaymentOptionInfo(PaymentOptionInfoViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            // Bindings in the XAML resolve against the injected view model.
            BindingContext = ViewModel;

            if (BuildConfig.AppName == "Obnovex")
            {
                titleLabel.TextColor = Color.White;
            }
        }

        void paymentinstrumentList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var list = sender as ListView;

            // Clearing the selection lets the same row be tapped again; a sender that isn't a
            // ListView is ignored.
            if (list != null)
                list.SelectedItem = null;
        }
    }
}
