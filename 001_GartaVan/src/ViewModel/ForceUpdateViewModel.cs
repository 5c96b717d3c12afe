/*
 * Gives the forced-update page a title and a command that calls the store service's OpenStore. The
 * command has no busy guard and no can-execute check.
 */
using Xamarin.Forms;
using GartaVan.Services;

namespace GartaVan.ViewModel
{
    public class ForceUpdateViewModel : BaseViewModel
	{
		Command redirectToStoreCommand;
		public Command RedirectToStoreCommand
		{
			get => redirectToStoreCommand;
			set
			{
				if (Equals(redirectToStoreCommand, value)) return;
				redirectToStoreCommand = value;
				OnPropertyChanged(nameof(RedirectToStoreCommand));
			}
		}

		public ForceUpdateViewModel(IStoreService storeService)
		{
			Title = App.AppTitle;

			RedirectToStoreCommand = new Command(() =>
			{
				storeService.OpenStore();
			});
		}
	}
}
