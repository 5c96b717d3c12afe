/*
 * Backs the about screen with the version text, localized description and a command that deletes
 * the current user's account. When the command runs while connected, a successful deletion pops
 * navigation to the root, shows a success toast, reruns the bootstrapper and opens the welcome
 * page. A failed deletion or no connectivity shows the same error toast instead. IsBusy is shared
 * by the command body and CanSend, so a second tap during a deletion returns at once.
 */
using System;
using System.Windows.Input;
using Autofac;
using Plugin.Toasts;
using GartaVan.Interfaces;
using GartaVan.Services;
using Xamarin.Forms;

namespace GartaVan.ViewModel
{
    public class AboutViewModel : BaseViewModel
    {
        private readonly IUserService userService;

        /// <summary>
        /// Resolved from the App.Context container on every read rather than stored in a field.
        /// </summary>
        public string Version => App.Context.Resolve<IVersionInfo>().VersionDetails;
        public string VersionTitle => L10n.Localize("VersionTitle");
        public string AppDescription => L10n.Localize("AppDescription");
        public ICommand SendRemoveAccountCommand { get => sendRemoveAccountCommand; set { if (Equals(sendRemoveAccountCommand, value)) { return; } sendRemoveAccountCommand = value; OnPropertyChanged(nameof(SendRemoveAccountCommand)); } }
        ICommand sendRemoveAccountCommand;

        public AboutViewModel(IUserService userService)
        {
            this.userService = userService;
            Title = App.AppTitle;
            Subtitle = "About";

            SendRemoveAccountCommand = new Command(async () =>
            {
                if (IsBusy)
                    return;
                IsBusy = true;

                if (App.Connectivity.IsConnected)
                {
                    // App.User is passed as is; CanSend is what keeps this from running with no
                    // signed-in user.
                    var success = await userService.DeleteUser(App.User);

                    if (!success)
                    {
                        await App.Notificator.Notify(ToastNotificationType.Error, L10n.Localize("CouldNotSaveRemoveAccountTitle"), L10n.Localize("CouldNotSaveRemoveAccount"), TimeSpan.FromSeconds(5));
                    }
                    else
                    {
                        await Navigation.PopToRootAsync();
                        App.Notificator.Notify(ToastNotificationType.Success, L10n.Localize("AboutUserAccountRemovedTitle"), L10n.Localize("AboutUserAccountRemoved"), TimeSpan.FromSeconds(5));
                        Bootstrapper.Run();
                        App.GotoWellcomePage();
                    }
                }
                else
                {
                    await App.Notificator.Notify(ToastNotificationType.Error, L10n.Localize("CouldNotSaveRemoveAccountTitle"), L10n.Localize("CouldNotSaveRemoveAccount"), TimeSpan.FromSeconds(5));
                }
                IsBusy = false;
            }, () => { return CanSend(); });
        }

        /// <summary>
        /// Serves as the command's can-execute check: false while a deletion is running or when
        /// App.User is null, since then there is no account to remove.
        /// </summary>
        public bool CanSend()
        {
            if (IsBusy)
                return false;

            if (App.User == null)
                return false;

            return true;
        }
    }
}
