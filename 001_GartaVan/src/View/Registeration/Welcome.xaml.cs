/*
 * Welcome screen for registration: it binds to the given registration view model, opens the terms
 * page modally when the terms label is tapped, and restyles logos and the register button by the
 * build's app name.
 */
using Autofac;
using System;
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View.Registeration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Welcome : ContentPage
    {
        readonly RegisterationViewModel viewModel;
        public Welcome(RegisterationViewModel viewModel)
        {
            // Empty title means pages pushed from here show no text beside their back arrow.
            NavigationPage.SetBackButtonTitle(this, "");

            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = viewModel;
            // Command when clicked the terms and conditions
            var tapGestureRecognizer = new TapGestureRecognizer();
            // A fresh terms page is resolved from the container on every tap.
            tapGestureRecognizer.Command = new Command(async () =>
            {
                var termsPage = App.Context.Resolve<Terms>();
                await Navigation.PushModalAsync(termsPage);
            });
            // Northbay Cabs builds hide the main logo and use yellow styling.
            if (BuildConfig.AppName == "Northbay Cabs")
            {
                logoImage.IsVisible = false;
                // text color
                this.Terms.TextColor = Color.Yellow;
                // Button config
                this.registerBtn.TextColor = Color.Black;
                this.registerBtn.BackgroundColor = Color.Yellow;
                this.registerBtn.WidthRequest = 300;
                this.registerBtn.CornerRadius = 15;
            }
            // The sub logo stays visible only for Cabline.
            if (BuildConfig.AppName != "Cabline")
            {
                subLogo.IsVisible = false;
            }
            // Add tap
            this.Terms.GestureRecognizers.Add(tapGestureRecognizer);

            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
