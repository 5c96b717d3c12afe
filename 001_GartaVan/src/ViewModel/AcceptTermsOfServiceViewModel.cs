/*
 * Backs the terms-of-service screen with a command that records the current user's acceptance
 * through IUserService. While connected, a successful call shows a thank-you toast, resets
 * Feedback to its placeholder and opens the map page. A failed call or no connectivity shows one
 * error toast. IsBusy guards the command and feeds CanSend, and every real change to Feedback asks
 * the command to re-check whether it can run.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Autofac;
using Plugin.Toasts;
using Polly;
using GartaVan.Interfaces;
using GartaVan.Services;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace GartaVan.ViewModel
{
    public class AcceptTermsOfServiceViewModel : BaseViewModel
    {
        private readonly IUserService userService;
        public ICommand SendAcceptTermsOfServiceCommand { get => sendAcceptTermsOfServiceCommand; set { if (Equals(sendAcceptTermsOfServiceCommand, value)) { return; } sendAcceptTermsOfServiceCommand = value; OnPropertyChanged(nameof(SendAcceptTermsOfServiceCommand)); } }
        ICommand sendAcceptTermsOfServiceCommand;

        public AcceptTermsOfServiceViewModel(
            IUserService userService)
        {
            this.userService = userService;
            Title = App.AppTitle;

            // The command must be assigned before Feedback is first set below, because the
            // Feedback setter casts this property to Command and calls ChangeCanExecute on it.
            SendAcceptTermsOfServiceCommand = new Command(async () =>
            {
                if (IsBusy)
                    return;

                IsBusy = true;

                if (App.Connectivity.IsConnected)
                {
                    // Reads App.User.Id directly, so App.User must already be set when this
                    // screen's command runs; CanSend does not check it.
                    var success = await this.userService.MarkTermsOfServiceAsync(App.User.Id);

                    if (!success)
                    { await App.Notificator.Notify(ToastNotificationType.Error, L10n.Localize("CouldNotSaveTermsOfServiceTitle"), L10n.Localize("CouldNotSaveTermsOfService"), TimeSpan.FromSeconds(5)); }
                    else
                    {
                        await App.Notificator.Notify(ToastNotificationType.Success, L10n.Localize("TermsOfServiceThankYouTitle"), L10n.Localize("TermsOfServiceThankYou"), TimeSpan.FromSeconds(5));
                        // Puts Feedback back to the localized placeholder, the same value the
                        // constructor sets, before leaving for the map page.
                        Feedback = L10n.Localize("FeedbackPlaceholder");
                        App.GotoMapViewPage();
                    }
                }
                else
                {
                    await App.Notificator.Notify(ToastNotificationType.Error, L10n.Localize("CouldNotSaveTermsOfServiceTitle"), L10n.Localize("CouldNotSaveTermsOfService"), TimeSpan.FromSeconds(5));
                }

                IsBusy = false;

            }, () => CanSend());

            Feedback = L10n.Localize("FeedbackPlaceholder");
        }


        string feedback;

        public bool CanSend()
        {
            if (IsBusy)
                return false;

            return true;
        }

        public string Feedback
        {
            get => feedback;
            set
            {
                // An ordinal match returns early, so assigning the same text raises no
                // PropertyChanged and no can-execute refresh.
                if (string.Equals(feedback, value, StringComparison.Ordinal))
                    return;

                feedback = value;
                OnPropertyChanged();
                ((Command)SendAcceptTermsOfServiceCommand).ChangeCanExecute();
            }
        }

    }
}
