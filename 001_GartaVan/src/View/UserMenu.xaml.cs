/*
 * Menu page that takes its title from the view model, recolors the header for one app name, and
 * passes each tapped list item to the view model for navigation.
 */
using GartaVan.Helpers;
using GartaVan.ViewModel;
using Xamarin.Forms;

namespace GartaVan.View
{
	public partial class UserMenu : ContentPage
	{
		public UserMenu(UserMenuViewModel viewModel)
		{
			NavigationPage.SetBackButtonTitle(this, "");
			InitializeComponent();
			ViewModel = viewModel;
			BindingContext = ViewModel;
			this.SetBinding(Page.TitleProperty, "Title");
			if (BuildConfig.AppName == "Northbay Cabs")
			{
				userHeader.BackgroundColor = Color.FromHex("#F7FA00");
			}
			menulist.ItemSelected += async (sender, args) =>
			{
				if (args.SelectedItem != null)
				{
					await viewModel.NavigateTo(args.SelectedItem as UserMenuItem);
					// Clearing the selection lets the same item be tapped again; it also re-fires
					// ItemSelected with null, which the check above ignores.
					menulist.SelectedItem = null;
				}
			};
		}

		public UserMenuViewModel ViewModel { get; }
	}
}
