using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    /// <summary>
    /// The order being built: addresses, car, pickup time, notes, company and price, payment and
    /// the options, each opening its own page through OrderViewModel's commands.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage
    {
        public OrderPage(OrderViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = viewModel;
            this.SetBinding(TitleProperty, nameof(viewModel.Title));
        }

        public OrderViewModel ViewModel { get; }
    }
}
