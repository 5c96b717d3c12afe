/*
 * Shows the end-user licence agreement in a web view, picking the page path from the device
 * language that the ILocalize dependency service reports. Links that leave the terms host open in
 * the system browser and are cancelled inside the page. The close command pops this page off the
 * modal stack.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GartaVan.Helpers;
using GartaVan.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Terms : ContentPage
	{
        private readonly string apiPath = Constants.ApiPath;
        
        public ICommand CloseTermsCommand
        {
            get { return _closeTermsCommand; }
            set
            {
                // Setting the same command again raises no PropertyChanged.
                if (Equals(_closeTermsCommand, value))
                {
                    return;
                }
                _closeTermsCommand = value;
                OnPropertyChanged(nameof(CloseTermsCommand));
            }
        }
        private ICommand _closeTermsCommand;
		public Terms ()
		{
			InitializeComponent ();
            // Binding to the page itself lets the XAML bind to CloseTermsCommand.
            BindingContext = this;

            var cultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            var Lpath = "EN";
            // Only Finnish ("fi") and Swedish ("sv", path "se") get their own path. Every other
            // language becomes "en", so the initial "EN" is always replaced.
            if (!cultureInfo.TwoLetterISOLanguageName.Equals("fi") && !cultureInfo.TwoLetterISOLanguageName.Equals("sv"))
            {
                Lpath = "en";
            }
            else  Lpath = cultureInfo.TwoLetterISOLanguageName == "sv" ? "se" : cultureInfo.TwoLetterISOLanguageName;
            // The handler is attached before Source is set.
            Browser.Navigating += Browser_Navigating; 
            Browser.Source = new UrlWebViewSource()
            {
                Url = string.Format("https://terms-host.example/eula/" + Lpath)
            };
            CloseTermsCommand = new Command(async () =>
            {
                await Navigation.PopModalAsync();
            });
        }

        private void Browser_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (!e.Url.ToLower().Contains("terms-host"))
            {
                Uri uri = new Uri(e.Url);
                Device.OpenUri(uri);
                e.Cancel = true;
            }
            else e.Cancel = false; 
        }
    }
}
