/*
 * Code-behind for a Xamarin.Forms page that takes an AddTaxiCardViewModel, makes it the binding
 * context, and binds the page's busy state and title to the view model's IsBusy and Title.
 */
namespace GartaVan.View {

	using GartaVan.ViewModel;

	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

    [XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AddTaxiCard : ContentPage {
		GartaVan.ViewModel.AddTaxiCardViewModel pm;
		public GartaVan.ViewModel.AddTaxiCardViewModel ViewModel {
			get { return pm; }
			set
			{
				// Setting the same instance again skips the assignment and the change
				// notification.
				if (object.Equals(pm , value)) {
					return;
				}
				pm = value;
				OnPropertyChanged("ViewModel");
			}
		}

		public AddTaxiCard(GartaVan.ViewModel.AddTaxiCardViewModel viewModel) {
			Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "");

			InitializeComponent();

			ViewModel = viewModel;

			BindingContext = ViewModel;

			// These paths resolve against the view model assigned as BindingContext above.
			this.SetBinding(Page.IsBusyProperty, "IsBusy");
			this.SetBinding(Page.TitleProperty, "Title");

			// Only the build whose AppName matches this value gets a rounded add button.
			if (BuildConfig.AppName == "Harbor City Cabs") {
				addButton.CornerRadius = 15;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
	}
}
