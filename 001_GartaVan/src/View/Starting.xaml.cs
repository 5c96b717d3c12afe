/*
 * Page that takes a StartingViewModel as its binding context and mirrors the view model's IsBusy
 * flag onto the page, clearing that flag when the page goes away.
 */
using GartaVan.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan.View {

	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class Starting : ContentPage {
		private StartingViewModel _viewModel;
		public Starting( StartingViewModel viewModel ) {
			// Gives pages pushed on top of this one a back button with no title text.
			NavigationPage.SetBackButtonTitle( this, "" );
			InitializeComponent();
			ViewModel = viewModel;
			BindingContext = ViewModel;
			// Binds the page's IsBusy to the view model, so the page's busy state follows the view
			// model.
			this.SetBinding( IsBusyProperty, nameof( ViewModel.IsBusy ) );

		}

		public StartingViewModel ViewModel {
			get => _viewModel;
			set {
				if( Equals( _viewModel, value ) )
					return;
				_viewModel = value;
				OnPropertyChanged();
			}
		}

		protected override void OnDisappearing() {
			base.OnDisappearing();
			// Resets busy state on leaving, so it does not stay set after navigation.
			ViewModel.IsBusy = false;
		}
		protected override void OnAppearing() {
			base.OnAppearing();
		}

	}
}
