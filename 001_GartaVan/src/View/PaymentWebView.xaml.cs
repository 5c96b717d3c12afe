/*
 * Runs a card payment inside a web view: the constructor points a hidden browser at the API's
 * redirect endpoint for one user and request, and the two navigation handlers react to each URL
 * the browser visits. Pages on the payment provider's host are shown to the user. A redirect
 * response URL instead hides the browser, raises PaymentWebViewCompleted with Ok, Cancelled or
 * Error according to its responseCode, and closes the modal page. The requestId and price fields
 * carry the constructor's values into that event.
 */
using System;
using GartaVan.Model;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity.Abstractions;
using System.Text.RegularExpressions;

namespace GartaVan.View
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class PaymentWebView : ContentPage
    {
        /// <summary>
        /// Raised from webOnEndNavigating each time a redirect response URL finishes loading, with
        /// a result built from the stored requestId and price.
        /// </summary>
        public event EventHandler<CardPaymentResult> PaymentWebViewCompleted;

        private readonly string requestId;
        private readonly decimal price;

        public PaymentWebView (string userId, string requestId, decimal price)
        {
            InitializeComponent ();

            this.requestId = requestId;
            this.price = price;

            this.Browser.Source = new UrlWebViewSource
            {
                Url = $"{Constants.ApiPath}register/redirect/?userid={userId}&registerrequestid={requestId}",
            };

            // The browser stays hidden through the first redirect and is only shown once a
            // provider page has loaded.
            this.Browser.IsVisible = false;
        }

        void webOnNavigating(object sender, WebNavigatingEventArgs args)
        {
            // Matches the response URL as soon as navigation starts, before it has loaded: it must
            // begin with ApiPath and carry responseCode as a query parameter, e.g. ApiPath +
            // "register/redirectresponse?id=1&responseCode=OK".
            if (Regex.IsMatch(args.Url, "^" + Constants.ApiPath + @"register/redirectresponse\S*[&?]responseCode="))
            {
                this.Browser.IsVisible = false;
                this.IconStack.IsVisible = true;
                this.TextStack.IsVisible = true;
                this.Image.IsVisible = true;
                this.SpinnerStack.IsVisible = false;
                this.Spinner.IsRunning = false;
                // Hides the whole page while the response loads; webOnEndNavigating then decides
                // the result.
                this.IsVisible = false;
            }
        }

        async void webOnEndNavigating(object sender, WebNavigatedEventArgs args)
        {
            // Ignores the initial redirect page set in the constructor, so only later URLs are
            // checked, in the order below.
            if (!args.Url.Contains(Constants.ApiPath + "register/redirect/"))
            {
                if (args.Url.Contains("nets.eu/"))
                {
                    this.Browser.IsVisible = true;
                    this.IconStack.IsVisible = false;
                    this.TextStack.IsVisible = false;
                    this.Image.IsVisible = false;
                    this.SpinnerStack.IsVisible = false;
                    this.Spinner.IsRunning = false;
                }
                else if (Regex.IsMatch(args.Url, "^" + Constants.ApiPath + @"register/redirectresponse\S*[&?]responseCode=OK"))
                {
                    this.Browser.IsVisible = false;
                    this.IconStack.IsVisible = true;
                    this.Image.IsVisible = true;
                    this.SpinnerStack.IsVisible = true;
                    this.Spinner.IsRunning = true;

                    // Only the Ok result sets Price; the Cancelled and Error results leave it at
                    // its default.
                    this.PaymentWebViewCompleted?.Invoke(this, new CardPaymentResult
                    {
                        RequestId = this.requestId,
                        Price = this.price,
                        ResultCode = CardPaymentResultCode.Ok
                    });

                    // Invoke runs the subscribers before the modal page is popped.
                    await Navigation.PopModalAsync();
                }
                else if (Regex.IsMatch(args.Url, "^" + Constants.ApiPath + @"register/redirectresponse\S*[&?]responseCode=Cancel"))
                {
                    this.Browser.IsVisible = false;
                    this.IconStack.IsVisible = true;
                    this.Image.IsVisible = true;
                    this.SpinnerStack.IsVisible = true;
                    this.Spinner.IsRunning = true;

                    this.PaymentWebViewCompleted?.Invoke(this, new CardPaymentResult
                    {
                        RequestId = this.requestId,
                        ResultCode = CardPaymentResultCode.Cancelled
                    });

                    await Navigation.PopModalAsync();
                }
                else if (Regex.IsMatch(args.Url, "^" + Constants.ApiPath + @"register/redirectresponse\S*[&?]responseCode="))
                {
                    // Reached only when OK and Cancel did not match, so any other responseCode
                    // value, e.g. responseCode=Failed, is reported as Error.
                    this.Browser.IsVisible = false;
                    this.IconStack.IsVisible = true;
                    this.Image.IsVisible = true;
                    this.SpinnerStack.IsVisible = true;
                    this.Spinner.IsRunning = true;

                    this.PaymentWebViewCompleted?.Invoke(this, new CardPaymentResult
                    {
                        RequestId = this.requestId,
                        ResultCode = CardPaymentResultCode.Error
                    });

                    await Navigation.PopModalAsync();
                }
            }
        }
    }
}
