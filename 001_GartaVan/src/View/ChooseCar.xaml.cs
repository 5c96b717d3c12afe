/*
 * Page where the user picks a car type for the current order. The chosen option is written to the
 * order state shared through the view model. If the choice differs from the stored one, service
 * providers are refreshed on the main thread before the page pops back.
 */
using System;
using System.Resources;
using System.Reactive.Linq;
using Xamarin.Forms;
using GartaVan.ViewModel;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using Autofac;
using Newtonsoft.Json;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using Plugin.Messaging;
using Plugin.Share;
using Xamarin.Forms.Xaml;
using GartaVan.Model;

namespace GartaVan.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseCar : ContentPage
    {
        OrderViewModel viewModel;
        public ChooseCar(OrderViewModel viewModel)
        {

            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = viewModel;

            this.SetBinding(TitleProperty, "Title");

            carTypeListOptionList.ItemSelected += async (sender, args) =>
            {
                // Clearing the selection below raises this event again with null, and this return
                // ends that second call.
                if(args.SelectedItem == null)
                {
                    return;
                }
                // Computed before the assignment, so it is true only for a new option.
                bool refreshServiceProviders = viewModel.OrderStateService.CarTypeOption
                    != args.SelectedItem as CarTypeOption;

                viewModel.OrderStateService.CarTypeOption = args.SelectedItem as CarTypeOption;
                // Lets the same row be tapped again later.
                carTypeListOptionList.SelectedItem = null;

                Device.BeginInvokeOnMainThread(async()=>
                {
                    if(refreshServiceProviders)
                    {
                        await App.Context.Resolve<ServiceProviderViewModel>()
                             .RefreshServiceProvidersAsync(false);
                    }

                    // Runs after the refresh completes, so the previous page sees the updated
                    // providers.
                    await Navigation.PopAsync();
                });
            };

            // Colour scheme used only for one build's app name.
            if (BuildConfig.AppName == "Lahden Jalretec")
            {
                BackgroundColor = Color.FromHex("#F7FA00");
                chooseCarTitle.TextColor = Color.Black;
                passengerNrTitle.TextColor = Color.Black;
                infoLabel.TextColor = Color.Black;

                PassengerNrPicker.BackgroundColor = Color.Black;
                PassengerNrPicker.TextColor = Color.FromHex("#F7FA00");
                PassengerNrPicker.TitleColor = Color.Black;
            }
        }
    }
}
