/*
 * Shows a booking page that binds to the given OrderViewModel, takes its title from the model's
 * Title, and limits the date picker to the next 90 days.
 */
using GartaVan.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookForLater : ContentPage
    {
        readonly OrderViewModel viewModel;
        public BookForLater(OrderViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = viewModel;
            this.SetBinding(TitleProperty, nameof(viewModel.Title));
            // Both limits are fixed when the page is built, so they do not move while the page
            // stays open.
            datePicker.MinimumDate = DateTime.Now;
            datePicker.MaximumDate = DateTime.Now + TimeSpan.FromDays(90);
        }
    }
}
