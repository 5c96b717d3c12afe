/*
 * Hosts the map page where pickup and destination addresses are picked, either by tapping the map
 * or by choosing from place suggestions shown under a search entry as the user types. Typed text
 * is debounced and handed to SearchPlaces, which fills and sizes the suggestion list. A chosen
 * suggestion is resolved to an Address and passed to SetAddress, which centres the map, drops a
 * pin for the current order state and writes the address back into the entry. The
 * preventGooglePlace flag is shared by these paths, so that text written by code does not start a
 * new search. Changes reported by the order state service clear pins and show the taxi's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Microsoft.AppCenter.Analytics;
using GartaVan.Model;
using GartaVan.PlacesApi;
using GartaVan.PlacesApi.Google.Places;
using GartaVan.Helpers;
using GartaVan.Services;
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace GartaVan.View
{
    public partial class MapView : ContentPage
    {
        private readonly MapViewModel viewModel;
        /// <summary>
        /// True after SetAddress writes the entry text, so the resulting text change hides
        /// suggestions instead of searching; it is reset to false when the entry gains focus.
        /// </summary>
        private bool preventGooglePlace;
        /// <summary>
        /// Holds the predictions currently shown in the suggestion list.
        /// </summary>
        private IEnumerable<IPredictionResult> predictions;

        public MapViewModel ViewModel => viewModel;

        public MapView(MapViewModel viewModel)
        {
            NavigationPage.SetBackButtonTitle(this, "");

            InitializeComponent();
            this.viewModel = viewModel;
            // The view model gets the page and, further down, the SetAddress and SetPosition
            // delegates, so it can move the map and fill the entry itself.
            this.viewModel.Page = this;
            BindingContext = viewModel;
            // The page title is bound to the view model's Title for every app name except this
            // one.
            if(BuildConfig.AppName!="Brirenia")
                this.SetBinding(TitleProperty, new Binding(nameof(Title), BindingMode.OneWay));
            this.SetBinding(IsBusyProperty, new Binding(nameof(IsBusy), BindingMode.OneWay));
            
            this.viewModel.OrderStateService.PropertyChanged += OrderStateServiceOnPropertyChanged;
            
            viewModel.SetAddress = SetAddress;
            viewModel.SetPosition = SetPosition;

            // Suggestions are fetched only after the text has stayed unchanged for 500 ms.
            // ObserveOn uses the context captured here in the constructor, so SearchPlaces runs on
            // that thread and can update the list view.
            Observable.FromEventPattern<TextChangedEventArgs>(searchEntry, "TextChanged").Select(eventPattern => eventPattern.EventArgs.NewTextValue)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(e =>
                {
                    SearchPlaces(e);
                });
            
            ApplyUIColors();

            Init();
        }

        private void ApplyUIColors()        {
            if(App.AppName == "DorvoVan")
            {
                addressBookButton.BackgroundColor = Color.Black;
                addressBookButton.TextColor = Color.Yellow;
                this.OnPropertyChanged(nameof(addressBookButton));
                searchEntry.TextColor = Color.Black;
                confirmButton.CornerRadius = 15;
            }
        }

        void Init()
        {
            map.Tapped += async (sender, args) =>
            {
                // A tap only looks up an address while one of the two address-collecting states is
                // active; in any other state it is ignored.
                if(viewModel.OrderStateService.OrderState == OrderState.CollectingPickupAddress ||
                    viewModel.OrderStateService.OrderState == OrderState.CollectingDestinationAddress)
                {
                    if(await viewModel.GetAddress(args.Position) is Address address)
                    {
                        SetAddress(address);
                    }
                }
            };
            
            autoCompleteListView.ItemTemplate = new DataTemplate(() =>
            {
                var textCell = new TextCell();
                textCell.TextColor = Color.Black;
                textCell.DetailColor = Color.Black;
                textCell.SetBinding(TextCell.TextProperty, new Binding(nameof(GooglePlacePrediction.Description)));
                return textCell;
            });

            searchEntry.Completed += SearchEntryOnCompleted;
            searchEntry.Focused += SearchEntryOnFocused;
            searchEntry.TextChanged += SearchEntryOnTextChanged;
            autoCompleteListView.ItemSelected += ItemSelected;
            map.RefreshRequired = true;
        }

        void SetPosition(Position position)
        {
            Device.BeginInvokeOnMainThread(() => 
            {
                map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(1)));
                map.IsVisible = true;
            });
        }
        
        void CreatePin(Address address, CustomPinType customPinType)
        {
            var customPin = new CustomPin
            {
                CustomPinType = customPinType,
                Position = new Position(address.Latitude, address.Longitude),
                Address = address
            };
            switch(customPinType)
            {
                case CustomPinType.DestinationAddress:
                    customPin.Label = L10n.Localize("DestinationAddressPinLabel");
                    break;
                case CustomPinType.PickupAddress:
                    customPin.Label = L10n.Localize("PickupAddressPinLabel");
                    break;
                case CustomPinType.Taxi:
                    customPin.Label = L10n.Localize("TaxiPinLabel");
                    break;
                default:
                    customPin.Label = null;
                    break; 
            }
            map.UpsertPin(customPin);
        }
        
        void ClearPins()
        {
            map.CustomPins.Clear();
        }

        private async void SearchPlaces(string text)
        {
            try
            {
                // Empty text also clears the current address, but text set by SetAddress (flag
                // true) leaves the address alone and only hides the list.
                if(preventGooglePlace || string.IsNullOrEmpty(text))
                {
                    autoCompleteListView.ItemsSource = null;
                    autoCompleteListView.IsVisible = false;
                    autoCompleteListView.HeightRequest = 0;
                    if(string.IsNullOrEmpty(text)) ClearAddress();
                    return;
                }
                
                if (await viewModel.GetGooglePlacesPredictionss(text) is IEnumerable<GooglePlacePrediction> predictions && predictions.Any())
                {
                    // With exactly one match and the entry not focused, the match is taken at once
                    // without showing the list.
                    if(predictions.Count() == 1 && !searchEntry.IsFocused)
                    {
                        HandleItemSelected(predictions.First());
                        return;
                    }
                    
                    this.predictions = predictions;
                    // Each row gets 40 units of height, and a single row gets twice that: 3
                    // predictions give 120, 1 prediction gives 80.
                    var numOfPredictions = predictions.Count();
                    var height = numOfPredictions * 40;
                    if(numOfPredictions == 1) height *= 2;
                    autoCompleteListView.HeightRequest = height;
                    autoCompleteListView.IsVisible = true;
                    autoCompleteListView.ItemsSource = this.predictions;

                    // While suggestions are shown, no address is selected until the user picks
                    // one.
                    ClearAddress();
                    
                    return;
                }

                autoCompleteListView.HeightRequest = 0;
                autoCompleteListView.IsVisible = false;

                ClearAddress();
            }
            catch (Exception e)
            {
                // Failures are only reported to analytics; the list keeps whatever state it had
                // before the exception.
                Analytics.TrackEvent("Exception", new Dictionary<string, string>
                {
                    {"Source", e.GetBaseException().Source},
                    {"Message", e.GetBaseException().Message}, 
                    {"StackTrace", e.GetBaseException().StackTrace}
                });
            }
        }

        private void ClearAddress()
        {
            viewModel.CurrentAddress = new Address();
        }
        private void SetAddress(Address address, bool updateCurrentAddress = true)
        {
            // Marshalled to the main thread because the view model can call this through its
            // delegate.
            Device.BeginInvokeOnMainThread(() =>
            {
                if(address != null)
                {
                    // Only addresses whose latitude and longitude are both above zero are centred
                    // and pinned; any other address, such as one with coordinates of 0, removes
                    // all pins instead.
                    if(address.Latitude > 0 && address.Longitude > 0)
                    {
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(address.Latitude, address.Longitude), Distance.FromKilometers(1)));

                        switch(viewModel.OrderStateService.OrderState)
                        {
                            case OrderState.CollectingPickupAddress:
                                CreatePin(address, CustomPinType.PickupAddress);
                                break;
                            case OrderState.CollectingDestinationAddress:
                                CreatePin(address, CustomPinType.DestinationAddress);
                                break;
                            // In any state other than destination collection, the address is
                            // pinned as a pickup.
                            default:
                                CreatePin(address, CustomPinType.PickupAddress);
                                break;
                        }
                    }
                    else
                    {
                        map.CustomPins.Clear();
                    }

                    searchEntry.InputTransparent = false;
                    // Set before the text is assigned below, so the text change that follows does
                    // not start a new suggestion search.
                    preventGooglePlace = true;
                    // Callers can pass false to show an address without replacing the view model's
                    // CurrentAddress.
                    if(updateCurrentAddress)
                    {
                        viewModel.CurrentAddress = address;
                    }
                    searchEntry.Text = address.CommonAddress;
                }
                else
                {
                    searchEntry.Text = "";
                }
            });
        }
        
        private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if(e.SelectedItem == null)
            {
                return;
            }

            var prediction = (GooglePlacePrediction)e.SelectedItem;
            HandleItemSelected(prediction);
        }

        private async void HandleItemSelected(GooglePlacePrediction prediction)
        {
            // Clearing the selection raises ItemSelected again with null, which ItemSelected
            // ignores; it also lets the same row be chosen again later.
            autoCompleteListView.SelectedItem = null;

            if(await ViewModel.GetGooglePlacesDetails(prediction) is Address address)
            {
                SetAddress(address);
            }

            // The list is hidden and the entry unfocused even when no details were returned.
            Reset();
        }

        private void Reset()
        {
            autoCompleteListView.ItemsSource = null;
            autoCompleteListView.IsVisible = false;
            autoCompleteListView.HeightRequest = 0;
            // Once the entry has lost focus, a later search that returns a single match selects it
            // automatically.
            searchEntry.Unfocus();
        }
        private void SearchEntryOnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, unlike the debounced search.
            viewModel.HasTextInSearchField = !string.IsNullOrWhiteSpace(searchEntry.Text);
            
            if(searchEntry.IsFocused)
            {
                // Editing the text by hand while focused drops an address that came from a map tap
                // or a suggestion: it is replaced by a blank address marked Manual, and the pins
                // are removed.
                if((viewModel.CurrentAddress?.AddressSource != default(AddressSource)) && (this.ViewModel.CurrentAddress != null))
                {
                    ClearAddress();
                    viewModel.CurrentAddress.AddressSource = AddressSource.Manual;
                    map.CustomPins.Clear();
                }
            }
        }

        private void SearchEntryOnCompleted(object sender, EventArgs e)
        {
            SearchPlaces(searchEntry.Text);
        }
        private void SearchEntryOnFocused(object sender, FocusEventArgs e)
        {
            if(e.IsFocused)
            {
                preventGooglePlace = false;
            }
        }
        private void OrderStateServiceOnPropertyChanged(object sender,System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch(args.PropertyName)
            {
                // On each taxi status change, pins are cleared when the order is no longer
                // ongoing, then a taxi pin is placed if the reported position has both coordinates
                // above zero.
                case nameof(viewModel.OrderStateService.TaxiOrderStatus):
                    if(!viewModel.OrderStateService.CurrentOrder.IsOngoing)
                    {
                        ClearPins();
                    }
                    if (viewModel.OrderStateService.TaxiOrderStatus?.Latitude > 0 && viewModel.OrderStateService.TaxiOrderStatus?.Longitude > 0)
                    {
                        SetCarLocationPin(viewModel.OrderStateService.TaxiOrderStatus.Latitude, viewModel.OrderStateService.TaxiOrderStatus.Longitude, viewModel.OrderStateService.TaxiOrderStatus.Carnumber.ToString());
                    }
                    break;
                // Starting a new order removes every pin.
                case nameof(viewModel.OrderStateService.NewOrder):
                    ClearPins();
                    break;
            }
        }

        void SetCarLocationPin(double latitude, double longitude, string carNbr)
        {
            // Only the coordinates are filled in, which is all CreatePin needs to position the
            // taxi pin.
            var address = new Address
            {
                Longitude = longitude,
                Latitude = latitude,

            };
            CreatePin(address, CustomPinType.Taxi);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press: back leaves the map while an address is being
            // collected, and is blocked while an order is being sent or followed.
            return !(viewModel.OrderStateService.OrderState == OrderState.CollectingPickupAddress ||
                     viewModel.OrderStateService.OrderState == OrderState.CollectingDestinationAddress);
        }
    }
}
