/*
 * Lets the signed-in user edit name, phone, email and privacy flags and save them through
 * IUserService, or wipe local data and sign out. Fields are loaded from App.User in the
 * constructor. Each edit re-runs its check and refreshes the save command's can-execute state.
 * Saving copies the fields into the user object and calls UpdateUser; on success it pops the page
 * with a toast, and on failure it shows an error toast and logs the exception to App Center
 * Analytics.
 */
using Microsoft.AppCenter.Analytics;
using Plugin.Toasts;
using Realms;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using GartaVan.Model;
using GartaVan.Services;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GartaVan.ViewModel
{
    public class UserConfigurationViewModel : BaseViewModel
    {
        readonly IUserService userService;
        /// <summary>
        /// Requires at least one digit and allows only digits, spaces, plus, minus and parentheses;
        /// e.g. "+12 (3) 45" matches but "12a" does not.
        /// </summary>
        const string phoneRegex = @"^(?=.*[0-9])[- +()0-9]+$";
        /// <summary>
        /// Matched against the lowercased email. The local part is either quoted or made of dotted
        /// characters ending in a letter or digit. The domain is either a bracketed IPv4-style
        /// literal or dotted labels ending in a label of 2 to 24 characters.
        /// </summary>
        const string emailRegex = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                      @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
        /// <summary>
        /// Exactly six digits and nothing else.
        /// </summary>
        const string pinRegex = @"^([0-9]{6})$";
        
        public UserConfigurationViewModel(IUserService userService, RealmConfiguration realmConfiguration)
        {
            this.userService = userService;

            Title = "Configuration";

            // The commands are created before the fields below are set, because the Name,
            // PhoneNumber and Email setters cast SaveConfigurationCommand and call
            // ChangeCanExecute on it.
            SaveConfigurationCommand = new Command(async () =>
            {
                await Execute();
            },
            CanExecute);

            ClearUserCommand = new Command(async () =>
            {
                // Deletes the local Realm database for this configuration and the stored login,
                // then returns to the root and shows the welcome page.
                Realm.DeleteRealm(realmConfiguration);
                DependencyService.Get<ISecureAuthStore>().DeleteLogin(App.AppName);
                await Navigation.PopToRootAsync();
                App.GotoWellcomePage();
                IsBusy = false;
            });

            user = App.User;
            AllowPushMessages = user.AllowPush;
            AllowShowPhoneNumber = user.AllowShowPhoneNumber;
            AllowReceiptToEmail = user.ReceiptToEmail;
            Name = user.Name;
            PhoneNumber = user.PhoneNumber;
            Email = user.Email;
        }

        bool CanExecute()
        {
            return NameIsValid && PhoneIsValid && EmailIsValid;
        }

        async Task Execute()
        {
            // Repeated taps are ignored while a save runs.
            if (IsBusy) return;

            IsBusy = true;

            user.AllowPush = true;
            user.AllowShowPhoneNumber = AllowShowPhoneNumber;
            user.Email = Email;
            user.Name = Name;
            user.PhoneNumber = PhoneNumber;
            user.ReceiptToEmail = AllowReceiptToEmail;

            // On failure the page stays open; the finally block clears IsBusy on both paths before
            // any navigation.
            try
            {
                await userService.UpdateUser(App.User);
            }
            catch (Exception ex)
            {
                await App.Notificator.Notify(ToastNotificationType.Error, L10n.Localize("SaveUserFailedTitle"), L10n.Localize("SaveUserFailed"), TimeSpan.FromSeconds(5));
                // Logs the innermost exception's source, message and stack trace as an Exception
                // event.
                Analytics.TrackEvent("Exception", new Dictionary<string, string> { { "Source", ex.GetBaseException().Source }, { "Message", ex.GetBaseException().Message }, { "StackTrace", ex.GetBaseException().StackTrace } });
                return;
            }
            finally
            {
                IsBusy = false;
            }

            await Navigation.PopAsync();
            await App.Notificator.Notify(ToastNotificationType.Success, L10n.Localize("UserSavedTitle"), L10n.Localize("UserSaved"), TimeSpan.FromSeconds(5));
        }

        #region Commands
        ICommand _saveConfigurationCommand;
        public ICommand SaveConfigurationCommand { get => _saveConfigurationCommand; set { if (Equals(_saveConfigurationCommand, value)) { return; } _saveConfigurationCommand = value; OnPropertyChanged(nameof(SaveConfigurationCommand)); } }

        ICommand _clearUserCommand;
        public ICommand ClearUserCommand { get => _clearUserCommand; set { if (Equals(_clearUserCommand, value)) { return; } _clearUserCommand = value; OnPropertyChanged(nameof(ClearUserCommand)); } }
        #endregion

        #region Fields
        User user;
        string name;
        public string Name
        {
            get => name;
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal)) return;
                name = value;
                // Notifying NameIsValid and refreshing can-execute keep the validation state and
                // the save button in step with each edit.
                OnPropertyChanged(nameof(NameIsValid));
                OnPropertyChanged(nameof(Name));
                ((Command)SaveConfigurationCommand).ChangeCanExecute();
            }
        }

        string phoneNumber;
        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                if (string.Equals(phoneNumber, value, StringComparison.Ordinal)) return;

                phoneNumber = value;
                OnPropertyChanged(nameof(PhoneIsValid));
                OnPropertyChanged(nameof(PhoneNumber));
                ((Command)SaveConfigurationCommand).ChangeCanExecute();
            }
        }

        string email;
        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal)) return;

                email = value;
                OnPropertyChanged(nameof(EmailIsValid));
                OnPropertyChanged(nameof(Email));
                ((Command)SaveConfigurationCommand).ChangeCanExecute();
            }
        }

        bool _AllowPushMessages;
        public bool AllowPushMessages { get => _AllowPushMessages; set { if (Equals(_AllowPushMessages, value)) { return; } _AllowPushMessages = value; OnPropertyChanged(nameof(AllowPushMessages)); } }

        bool _AllowReceiptToEmail;
        public bool AllowReceiptToEmail { get => _AllowReceiptToEmail; set { if (Equals(_AllowReceiptToEmail, value)) { return; } _AllowReceiptToEmail = value; OnPropertyChanged(nameof(AllowReceiptToEmail)); } }

        bool _AllowShowPhoneNumber;
        public bool AllowShowPhoneNumber { get => _AllowShowPhoneNumber; set { if (Equals(_AllowShowPhoneNumber, value)) { return; } _AllowShowPhoneNumber = value; OnPropertyChanged(nameof(AllowShowPhoneNumber)); } }

        string pin;
        public string Pin
        {
            get => pin;
            set
            {
                // Pin is validated but is not part of CanExecute, so this setter does not refresh
                // the save command.
                if (string.Equals(pin, value, System.StringComparison.Ordinal)) return;

                pin = value;
                OnPropertyChanged(nameof(PinIsValid));
                OnPropertyChanged(nameof(Pin));
            }
        }
        #endregion

        #region Validation of user input
        /// <summary>
        /// Needs at least three characters: "Al" fails and "Ann" passes.
        /// </summary>
        public bool NameIsValid => !string.IsNullOrEmpty(Name) && Name.Length > 2;

        public bool PhoneIsValid
        {
            get
            {
                if (string.IsNullOrEmpty(PhoneNumber))
                    return false;

                var regEx = new Regex(phoneRegex);
                return regEx.IsMatch(PhoneNumber);
            }
        }

        public bool EmailIsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Email))
                    return false;

                var regEx = new Regex(emailRegex);
                return regEx.IsMatch(Email.ToLower());
            }
        }

        public bool PinIsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Pin))
                    return false;

                var regEx = new Regex(pinRegex);
                return regEx.IsMatch(Pin);
            }
        }
        #endregion

        /// <summary>
        /// Applies the same three checks as CanExecute.
        /// </summary>
        private bool CanRegister()
        {
            return NameIsValid && PhoneIsValid && EmailIsValid;
        }

        /// <summary>
        /// Depends only on the six-digit PIN check.
        /// </summary>
        private bool CanConfirm()
        {
            return PinIsValid;
        }
    }
}
