/*
 * Hosts a sort selector and a list bound to the injected ServiceProviderViewModel. The constructor
 * styles the sort control, then fills it with three localized options and preselects the first.
 * While the page is visible it recolors the app-wide navigation bar, and it restores the brand
 * colors when the page disappears. It also clears list selections so rows act as taps.
 */
using System;
using System.Collections.Generic;
using GartaVan.Services;
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View.Order
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceProviderPage : ContentPage, IDisposable
    {
        private readonly ServiceProviderViewModel viewModel;

        public ServiceProviderPage(ServiceProviderViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;

            // GlobalSetting is static, so these values apply to every SelectionView in the app,
            // not only this one.
            AppendSortButtonStyle();
            SelectionView.ItemsSource = new List<string> {
                    L10n.Localize("Closest"),
                    L10n.Localize("Price"),
                    L10n.Localize("Rating")
                };
            // Index 0 makes "Closest" the initial sort choice.
            SelectionView.SelectedIndex = 0;

        }

        private void AppendSortButtonStyle()
        {
            Plugin.InputKit.Shared.Controls.SelectionView.GlobalSetting.BorderColor = Color.Transparent;
            Plugin.InputKit.Shared.Controls.SelectionView.GlobalSetting.TextColor =
                    (Color)Application.Current.Resources["PrimaryColor"];
            if (Device.RuntimePlatform == Device.iOS)
            {
                Plugin.InputKit.Shared.Controls.SelectionView.GlobalSetting.FontFamily =
                    "Bold";
                Plugin.InputKit.Shared.Controls.SelectionView.GlobalSetting.FontSize = 18;
            }
        }

        private void OnPageAppearing(object sender, EventArgs e)
        {
            var navPage = Application.Current.MainPage as NavigationPage;
            navPage.BarBackgroundColor = (Color)Application.Current.Resources["LigthBgColor"];
            navPage.BarTextColor = (Color)Application.Current.Resources["BrandColor"];
        }

        /// <summary>
        /// Undoes OnPageAppearing so later pages get the brand-colored bar with white text again.
        /// </summary>
        private void OnPageDisappearing(object sender, EventArgs e)
        {
            var navPage = Application.Current.MainPage as NavigationPage;
            navPage.BarBackgroundColor = (Color)Application.Current.Resources["BrandColor"];
            navPage.BarTextColor = Color.White;
        }

        public void Dispose()
        {
        }

        private void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting to null raises ItemSelected again with no item, and this check ends that
            // second call instead of looping.
            if (((ListView)sender).SelectedItem != null)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
