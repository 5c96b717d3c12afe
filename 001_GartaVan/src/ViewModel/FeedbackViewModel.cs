/*
 * Sends the user's free-text feedback, with the last known device coordinates, through the user
 * service. On success it closes the page and thanks the user; when offline or when saving fails,
 * it shows an error toast instead.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.Geolocator.Abstractions;
using GartaVan.DTO;
using GartaVan.Services;

namespace GartaVan.ViewModel
{
	public class FeedbackViewModel : BaseViewModel
	{
		readonly IUserService userService;

		ICommand sendFeedbackCommand;
		public ICommand SendFeedbackCommand
		{
			get => sendFeedbackCommand;
			set
			{
				if (Equals(sendFeedbackCommand, value)) return;
				sendFeedbackCommand = value;
				OnPropertyChanged(nameof(SendFeedbackCommand));
			}
		}


		public FeedbackViewModel(IUserService userService)
		{
			this.userService = userService;

			Title = App.AppTitle;
			// lastPosition is static, so each new view model resets the shared coordinates to zero
			// for every instance.
			lastPosition.Latitude = 0;
			lastPosition.Longitude = 0;

			SendFeedbackCommand = new Command(async() =>
			{
				if (IsBusy) { return; }
				IsBusy = true;

				if (App.Connectivity.IsConnected)
				{
					var geoposition = await App.GeoLocator.GetLastKnownLocationAsync();
					
					// When no last known location is available, the previously stored coordinates
					// are sent; these are zero right after construction.
					if (geoposition != null)
						lastPosition = geoposition;
					
					bool success = await this.userService.UpdateFeedbackAsync(
						App.User.Id, new FeedbackDTO { Comments = Feedback, Latitude = lastPosition.Latitude, Longitude = lastPosition.Longitude });

					if (!success)
					{
						await App.Notificator.Notify(
							Plugin.Toasts.ToastNotificationType.Error, L10n.Localize("CouldNotSaveFeedbackTitle"), L10n.Localize("CouldNotSaveFeedback"), TimeSpan.FromSeconds(5));
					}
					else
					{
						await Navigation.PopAsync(true);

						await App.Notificator.Notify(
							Plugin.Toasts.ToastNotificationType.Success, L10n.Localize("FeedbackThankYouTitle"), L10n.Localize("FeedbackThankYou"), TimeSpan.FromSeconds(5));

						// Restoring the placeholder makes CanSend false, which disables the
						// command until new text is typed.
						Feedback = L10n.Localize("FeedbackPlaceholder");
					}
				}
				else
				{
					await App.Notificator.Notify(
						Plugin.Toasts.ToastNotificationType.Error, L10n.Localize("CouldNotSaveFeedbackTitle"), L10n.Localize("CouldNotSaveFeedback"), TimeSpan.FromSeconds(5));
				}

				IsBusy = false;
			}, CanSend);

			// Set only after the command exists, because the Feedback setter casts
			// SendFeedbackCommand to Command and calls ChangeCanExecute on it.
			Feedback = L10n.Localize("FeedbackPlaceholder");
		}

		public bool CanSend()
		{
			if (IsBusy)
				return false;

			// Text equal to the localized placeholder counts as empty, so unedited placeholder
			// text cannot be sent.
			if (string.IsNullOrWhiteSpace(Feedback) || Feedback == L10n.Localize("FeedbackPlaceholder"))
				return false;

			return true;
		}

		string feedback;
		public string Feedback
		{
			get => feedback;
			set
			{
				if (string.Equals(feedback, value, StringComparison.Ordinal)) return;
				feedback = value;
				OnPropertyChanged(nameof(Feedback));
				((Command)SendFeedbackCommand).ChangeCanExecute();
			}
		}

		public static Position lastPosition = new Position();
	}
}
