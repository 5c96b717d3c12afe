using System;
using GartaVan.ViewModel;
using Xamarin.Forms;


namespace GartaVan.View
{
    public partial class AskTermsOfService : ContentPage
    {
        /// <summary>
        /// view model which handles sending data back to app
        /// </summary>
        private readonly AcceptTermsOfServiceViewModel viewModel;

        private readonly string apiPath = Constants.ApiPath;

        // only option is to accept terms of use for application to work, if refused then user cannot use application
        public AskTermsOfService(AcceptTermsOfServiceViewModel viewModel)
        {

            InitializeComponent();
            this.viewModel = viewModel;

            BindingContext = viewModel;

            var ci = DependencyService.Get<Interfaces.ILocalize>().GetCurrentCultureInfo();
            string language;

            // check if device language has to change the URL address to get right language to terms of use (Swedish, "sv", has the path "se")
            if (ci.TwoLetterISOLanguageName.Equals("fi") || ci.TwoLetterISOLanguageName.Equals("sv"))
                language = ci.TwoLetterISOLanguageName == "sv" ? "se" : ci.TwoLetterISOLanguageName;
            else
                language = "en";

            // Subscribed before Source is set so the first navigation also passes this check.
            Browser.Navigating += Browser_Navigating;
            Browser.Source = new UrlWebViewSource { Url = string.Format("https://taxiterms.example/eula/" + language) };
        }


        /// <summary>
        /// cancels loading of URLs which don't contain string taxiterms, opens the url in a new browser window so user is able to view terms
        /// </summary>
        private void Browser_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Any URL without "taxiterms" (case-insensitive) leaves the embedded browser, so the
            // terms page and its own links stay inside while outside links go to the system
            // browser.
            if (!e.Url.ToLower().Contains("taxiterms"))
            {
                var uri = new Uri(e.Url);
                Device.OpenUri(uri);
                // Cancelling keeps the embedded browser on the terms page after the link is handed
                // to the system browser.
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }


        }

    }
}
