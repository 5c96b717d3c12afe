/*
 * Holds the details of one service provider for a bound info page. SetServiceProvider copies the
 * provider's name, order phone number and web address into change-notifying properties and refills
 * the list of payment options the provider allows. The commands then act on that provider: one
 * asks for confirmation and opens its web address in the browser, one opens the phone dialer with
 * the stored number, and one closes the modal page. SetServiceProvider has to run before
 * OpenWebUrlCommand executes, because that command reads the stored provider directly.
 */
using MR.Gestures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using GartaVan.Helpers;
using GartaVan.Model;
using GartaVan.Services;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    public class PaymentOptionInfoViewModel : BaseViewModel
    {
        private bool notifyRunning;
        /// <summary>
        /// Set only by SetServiceProvider; OpenWebUrlCommand reads its Name and WebUrl from here,
        /// not from the bound properties.
        /// </summary>
        private ServiceProvider selectedServiceProvider;

        private string name;
        private string companyWebUrl;
        private string phoneNr;
        private string selectedPaymentFunction;
        private ObservableCollection<PaymentOptionListNode> allowedPaymentFunctions;

        public PaymentOptionInfoViewModel()
        {
            // Created once here and then refilled in place, so a view bound to it keeps the same
            // collection instance and sees the Clear and Add notifications.
            AllowedPaymentFunctions = new ObservableCollection<PaymentOptionListNode>();
        }

        public void SetServiceProvider(ServiceProvider serviceProvider)
        {
            selectedServiceProvider = serviceProvider;
            Name = serviceProvider.Name;
            PhoneNr = serviceProvider.OrderPhoneNr;
            CompanyWebUrl = serviceProvider.WebUrl;
            // Clearing first means repeated calls replace the previous provider's options instead
            // of appending to them. Each allowed function is mapped through
            // PaymentUtils.PaymentOptions to the node shown in the list, in the provider's order.
            AllowedPaymentFunctions.Clear();
            foreach (AllowedPaymentfunctions paymentfunctions in serviceProvider.AllowedPaymentfunctions)
            {
                AllowedPaymentFunctions.Add(PaymentUtils.PaymentOptions[paymentfunctions]);
            }
        }

        /// <summary>
        /// Expression-bodied, so every read of the property builds a new Command; the dialog
        /// message joins two localized pieces around the provider name.
        /// </summary>
        public ICommand OpenWebUrlCommand => new Command(async () =>
        {
            bool open = await Application.Current.MainPage.DisplayAlert(
                L10n.Localize("ProviderSheetTitle"),
                L10n.Localize("ProviderDesc1") + " " + selectedServiceProvider.Name + " " + L10n.Localize("ProviderDesc2"),
                L10n.Localize("Open"),
                L10n.Localize("Cancel"));

            if (open)
            {
                string url = selectedServiceProvider.WebUrl.Contains("http") ? selectedServiceProvider.WebUrl : "http://" + selectedServiceProvider.WebUrl;
                await Xamarin.Essentials.Browser.OpenAsync(url);
            }
        });

        /// <summary>
        /// Opens the phone dialer with the stored number. An empty or null number does nothing, and
        /// an exception from the dialer is sent to App Center Analytics with its message and stack
        /// trace instead of reaching the UI.
        /// </summary>
        public ICommand CopyPhoneNrCommand => new Command(() =>
        {
            if (string.IsNullOrEmpty(phoneNr))
            {
                return;
            }

            try
            {
                Xamarin.Essentials.PhoneDialer.Open(phoneNr);
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("PaymentOptionInfoViewModel.CopyPhoneNrCommand", new Dictionary<string, string>
                {
                    { "Exception Message", ex.Message },
                    { "StackTrace", ex.StackTrace }
                });
            }
        });

        /// <summary>
        /// Closes the modal page with animation, so this page has to have been pushed modally on
        /// the main page's navigation stack.
        /// </summary>
        public ICommand ContinueCommand => new Command(async () => await Application.Current.MainPage.Navigation.PopModalAsync(true));

        public string Name
        {
            get => name;
            set
            {
                // Ordinal comparison means a value differing only in case still counts as a change
                // and raises PropertyChanged; an identical value raises nothing.
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string CompanyWebUrl
        {
            get => companyWebUrl;
            set
            {
                if (string.Equals(companyWebUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                companyWebUrl = value;
                OnPropertyChanged(nameof(CompanyWebUrl));
            }
        }

        public string PhoneNr
        {
            get => phoneNr;
            set
            {
                if (string.Equals(phoneNr, value, StringComparison.Ordinal))
                {
                    return;
                }

                phoneNr = value;
                OnPropertyChanged(nameof(PhoneNr));
            }
        }

        public string SelectedPaymentFunction
        {
            get => selectedPaymentFunction;
            set
            {
                if (string.Equals(selectedPaymentFunction, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedPaymentFunction = value;
                OnPropertyChanged(nameof(SelectedPaymentFunction));
            }
        }

        public ObservableCollection<PaymentOptionListNode> AllowedPaymentFunctions
        {
            get => allowedPaymentFunctions;
            set
            {
                if (Equals(AllowedPaymentFunctions, value))
                {
                    return;
                }

                allowedPaymentFunctions = value;
                OnPropertyChanged(nameof(AllowedPaymentFunctions));
            }
        }
    }
}
