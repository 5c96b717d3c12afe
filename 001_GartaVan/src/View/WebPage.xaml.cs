/*
 * Runs payment-card registration in a web view. The constructor points the browser at the API's
 * register redirect URL with the user and request ids, and keeps it hidden until a nets.eu page
 * finishes loading. When the browser starts navigating to a URL under the API's redirectresponse
 * path that carries a responseCode, the page switches from the browser to its icon view. When such
 * a URL finishes loading, its code is mapped to OK, Cancel or Error and passed with the request id
 * to the settings view model, and then the modal page is popped.
 */
using System;

using Xamarin.Forms;
using System.Text.RegularExpressions;

namespace GartaVan.View
{
	public partial class WebPage : ContentPage
	{
		string requestId;

		private readonly string apiPath = Constants.ApiPath;

        private ViewModel.PaymentSettingsViewModel settingsViewModel;

        public ViewModel.PaymentSettingsViewModel SettingsViewModel
        {
            get { return settingsViewModel; }
            set
            {
                // Assigning the same view model again raises no property-change notification.
                if (Equals(settingsViewModel, value))
                    return;

                settingsViewModel = value;
                OnPropertyChanged(nameof(SettingsViewModel));
            }
        }
        public WebPage(ViewModel.PaymentSettingsViewModel settingsViewModel, string userId, string requestId)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();

            this.SettingsViewModel = settingsViewModel;
			this.requestId = requestId;

			Browser.Source = new UrlWebViewSource
			{
				Url = String.Format(apiPath + "register/redirect/?userid={0}&registerrequestid={1}", userId, requestId)
			};

			Browser.IsVisible = false;
		}

		void webOnNavigating(object sender, WebNavigatingEventArgs args)
		{
			var url = args.Url;
			// \S* allows any query text before responseCode, as long as responseCode follows & or
			// ?.
			if (Regex.IsMatch(url, "^" + apiPath + "register/redirectresponse\\S*[&?]responseCode="))
			{
				Browser.IsVisible = false;
				IconStack.IsVisible = true;
				TextStack.IsVisible = true;
				Image.IsVisible = true;

				SpinnerStack.IsVisible = false;
				Spinner.IsRunning = false;

				IsVisible = false;
			}
		}

		async void webOnEndNavigating(object sender, WebNavigatedEventArgs args)
		{
			var url = args.Url;
			// Finished loads of the starting redirect URL are ignored, so the browser stays hidden
			// until a nets.eu page loads.
			if (!url.Contains(apiPath + "register/redirect/"))
			{
				if (url.Contains("nets.eu/"))
				{
					Browser.IsVisible = true;
					IconStack.IsVisible = false;
					TextStack.IsVisible = false;
					Image.IsVisible = false;

					SpinnerStack.IsVisible = false;
					Spinner.IsRunning = false;
				}
				else if (Regex.IsMatch(url, "^" + apiPath + "register/redirectresponse\\S*[&?]responseCode=OK"))
				{
					Browser.IsVisible = false;
					IconStack.IsVisible = true;
					Image.IsVisible = true;
					SpinnerStack.IsVisible = true;
					Spinner.IsRunning = true;
					await SettingsViewModel.HandlePaymentCardResult("OK", requestId);
					await Navigation.PopModalAsync();
				}
				else if (Regex.IsMatch(url, "^" + apiPath + "register/redirectresponse\\S*[&?]responseCode=Cancel"))
				{
					Browser.IsVisible = false;
					IconStack.IsVisible = true;
					Image.IsVisible = true;
					SpinnerStack.IsVisible = true;
					Spinner.IsRunning = true;
					await SettingsViewModel.HandlePaymentCardResult("Cancel", requestId);
					await Navigation.PopModalAsync();
				}
				else if (Regex.IsMatch(url, "^" + apiPath + "register/redirectresponse\\S*[&?]responseCode="))
				{
					Browser.IsVisible = false;
					IconStack.IsVisible = true;
					Image.IsVisible = true;
					SpinnerStack.IsVisible = true;
					Spinner.IsRunning = true;
					await SettingsViewModel.HandlePaymentCardResult("Error", requestId);
					await Navigation.PopModalAsync();
				}
			}
		}
	}
}
