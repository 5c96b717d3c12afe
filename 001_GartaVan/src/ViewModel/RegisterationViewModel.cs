/*
 * Drives a two-step sign-up. The user enters a name, phone number and e-mail, and Register sends
 * them to the user service along with locale, time zone, device details and app version.
 * ValidatePin then sends the six-digit code together with the registration id that call returned.
 * The field setters raise change events for the validity flags and re-check the commands'
 * can-execute state, so buttons follow the input as it is typed. The phone and e-mail checks each
 * require the other field to be valid too, and both write IsBusy when read. Pages are opened as
 * modals resolved from the app container.
 */
using Autofac;
using AutoMapper;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using GartaVan.DTO;
using GartaVan.Helpers;
using GartaVan.Interfaces;
using GartaVan.Services;
using GartaVan.View;
using Xamarin.Forms;
using Plugin.Toasts;
using Plugin.InputKit.Shared.Controls;

namespace GartaVan.ViewModel
{
        public class RegisterationViewModel : BaseViewModel
    {

        /// <summary>
        /// Handles both server calls of the flow: RegisterUser in Register and ValidatePin in
        /// ValidatePin.
        /// </summary>
        private readonly IUserService userService;
        /// <summary>
        /// Needs a leading + and a 1–3 digit country code, then 8–14 digits, and nothing after
        /// them. Example: "+358401234567" matches, "0401234567" and "+358401234567x" do not.
        /// </summary>
        private const string phoneRegex = @"^(\+\d{1,3}[- ]?)\d{8,14}$";
        private const string emailRegex = @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
        /// <summary>
        /// Exactly six digits: "123456" matches, while "12345" and "1234567" do not.
        /// </summary>
        private const string pinRegex = @"^([0-9]{6})$";

        private ICommand startRegisterCommand;
        private ICommand gotoSettingsPageCommand;
        private ICommand registerCommand;
        private ICommand validateCommand;
        private bool useForChanges;
        private string name;
        private string phonenumber;
        private string email;
        private bool allowPushMessages;
        private bool allowReceiptToEmail;
        private bool allowShowPhoneNumber;
        private string registerationId;
        private string pin;

        /// <summary>
        /// GotoSettingsPageCommand is gated by CanRegister and ValidateCommand by CanConfirm, and
        /// the setters below call ChangeCanExecute on those two, which is why they are cast to
        /// Command there. The other two commands have no gate and rely on the IsBusy check inside
        /// their methods.
        /// </summary>
        public RegisterationViewModel(IUserService userService)
        {
            this.userService = userService;
            StartRegisterCommand = new Command(async () => await StartRegister());
            GotoSettingsPageCommand = new Command(async () => await AskForSettings(), CanRegister);
            RegisterCommand = new Command(async () => await Register());
            ValidateCommand = new Command(async () => await ValidatePin(), CanConfirm);
        }

        public ICommand StartRegisterCommand
        {
            get { return startRegisterCommand; }
            set
            {
                // An equal value returns early so no change event is raised; the other properties
                // below follow the same pattern.
                if (object.Equals(startRegisterCommand, value))
                {
                    return;
                }

                startRegisterCommand = value;
                OnPropertyChanged("StartRegisterCommand");
            }
        }



        public ICommand GotoSettingsPageCommand
        {
            get { return gotoSettingsPageCommand; }
            set
            {
                if (object.Equals(gotoSettingsPageCommand, value))
                {
                    return;
                }

                gotoSettingsPageCommand = value;
                OnPropertyChanged("GotoSettingsPageCommand");
            }
        }

        public ICommand RegisterCommand
        {
            get { return registerCommand; }
            set
            {
                if (object.Equals(registerCommand, value))
                {
                    return;
                }

                registerCommand = value;
                OnPropertyChanged("RegisterCommand");
            }
        }

        public ICommand ValidateCommand
        {
            get { return validateCommand; }
            set
            {
                if (object.Equals(validateCommand, value))
                {
                    return;
                }

                validateCommand = value;
                OnPropertyChanged("ValidateCommand");
            }
        }

        public bool UseForChanges
        {
            get { return useForChanges; }
            set
            {
                if (useForChanges == value)
                {
                    return;
                }

                useForChanges = value;
                OnPropertyChanged("UseForChanges");
            }
        }


        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                // NameIsValid is computed, so its change is announced here for bindings to re-read
                // it; CanRegister is then re-evaluated through ChangeCanExecute.
                OnPropertyChanged("NameIsValid");
                OnPropertyChanged("Name");
                ((Command)GotoSettingsPageCommand).ChangeCanExecute();
            }
        }

        public string PhoneNumber
        {
            get
            {
                return phonenumber;
            }
            set
            {
                if (string.Equals(phonenumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                phonenumber = value;

                // Phone and e-mail validity each depend on both fields, so a phone edit raises
                // EmailIsValid as well. CountryCode is raised too, as it can fall back to the
                // phone prefix.
                OnPropertyChanged("PhoneIsValid");
                OnPropertyChanged("phoneIsValid");
                OnPropertyChanged("EmailIsValid");
                OnPropertyChanged("SimCountryCode");
                OnPropertyChanged("CountryCode");

                OnPropertyChanged("PhoneNumber");
                // Reading PhoneIsValid runs its getter, which sets IsBusy to the inverse of the
                // combined result before the command below is re-checked.
                var test = PhoneIsValid;

                ((Command)GotoSettingsPageCommand).ChangeCanExecute();
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal))
                {
                    return;
                }

                email = value;

                // Mirrors the phone setter: both combined flags are raised, since each depends on
                // both fields.
                OnPropertyChanged("emailIsValid");
                OnPropertyChanged("PhoneIsValid");
                OnPropertyChanged("EmailIsValid");

                OnPropertyChanged("Email");
                // As in the phone setter, reading EmailIsValid updates IsBusy before the command
                // re-check.
                var test = EmailIsValid;
                ((Command)GotoSettingsPageCommand).ChangeCanExecute();
            }
        }



        /// <summary>
        /// Uses the device region's two-letter code, such as "FI". If reading the region throws, it
        /// falls back to guessing from the phone prefix through SimCountryCode.
        /// </summary>
        public string CountryCode
        {
            get
            {
                var countryCode = "";
                try
                {
                    countryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                }
                catch (Exception)
                {
                    countryCode = SimCountryCode;
                }

                return countryCode;
            }
        }

        public string LanguageCode
        {
            get
            {
                return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            }
        }

        public TimeSpan Offset
        {
            get
            {
                // The current offset from UTC, including any daylight saving now in effect.
                return DateTimeOffset.Now.Offset;
            }
        }

        public string TimeZone
        {
            get
            {
                // Sends the standard-time name even during daylight saving; Offset carries the
                // current shift.
                return TimeZoneInfo.Local.StandardName;
            }
        }

        public string OS
        {
            get
            {
                return Device.OS.ToString();
            }
        }

        public string DeviceIdiom
        {
            get
            {
                return Device.Idiom.ToString();
            }
        }

        public string OSVersion
        {
            get
            {
                return Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
            }
        }

        public string DeviceId
        {
            get
            {
                return Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;
            }
        }

        public string Model
        {
            get
            {
                return Plugin.DeviceInfo.CrossDeviceInfo.Current.Model;
            }
        }

        public string NotificationId
        {
            get
            {
                // Push token read from app settings at the moment the request is built.
                return GartaVan.Helpers.Settings.PushNotificationToken;
            }
        }

        public string AppVersion
        {
            get
            {
                // Resolved from the app container on every read, so an IVersionInfo registration
                // must exist before Register runs.
                return App.Context.Resolve<IVersionInfo>().VersionCode.ToString();
            }
        }
        public bool AllowPushMessages
        {
            get
            {
                return allowPushMessages;
            }

            set
            {
                if (allowPushMessages == value)
                {
                    return;
                }

                allowPushMessages = value;
                OnPropertyChanged("AllowPushMessages");
            }
        }

        public bool AllowReceiptToEmail
        {
            get
            {
                return allowReceiptToEmail;
            }

            set
            {
                if (allowReceiptToEmail == value)
                {
                    return;
                }

                allowReceiptToEmail = value;
                OnPropertyChanged("AllowReceiptToEmail");
            }
        }

        public bool AllowShowPhoneNumber
        {
            get
            {
                return allowShowPhoneNumber;
            }

            set
            {
                if (allowShowPhoneNumber == value)
                {
                    return;
                }

                allowShowPhoneNumber = value;
                OnPropertyChanged("AllowShowPhoneNumber");
            }
        }


        public string RegisterationId
        {
            get
            {
                return registerationId;
            }
            set
            {
                if (string.Equals(registerationId, value, StringComparison.Ordinal))
                {
                    return;
                }

                registerationId = value;
                OnPropertyChanged("RegisterationId");
            }
        }

        public string Pin
        {
            get
            {
                return pin;
            }
            set
            {
                if (string.Equals(pin, value, StringComparison.Ordinal))
                {
                    return;
                }

                pin = value;
                // CanClickConfirm is raised alongside PinIsValid so a binding on it re-reads
                // CanConfirm; ValidateCommand is re-checked for the same reason.
                OnPropertyChanged("PinIsValid");
                OnPropertyChanged("CanClickConfirm");

                OnPropertyChanged("Pin");
                ((Command)ValidateCommand).ChangeCanExecute();
            }
        }

        /// <summary>
        /// Needs at least three characters: "Al" fails, "Ali" passes.
        /// </summary>
        public bool NameIsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Name))
                {
                    return false;
                }

                return Name.Length > 2;
            }
        }

        /// <summary>
        /// True only when the phone matches phoneRegex and the e-mail check passes too, so one bad
        /// field marks both invalid. For example, "+358401234567" with an empty e-mail gives false.
        /// The getter also sets IsBusy to the negated result, so reading it while input is invalid
        /// makes IsBusy true.
        /// </summary>
        public bool PhoneIsValid
        {
            get
            {
                if (string.IsNullOrEmpty(PhoneNumber))
                {
                    return false;
                }

                Regex regexp = new Regex(phoneRegex);
                var isValid = regexp.IsMatch(PhoneNumber);
                if (isValid == true)
                    isValid = emailIsValid;

                IsBusy = !isValid;

                return isValid;
            }
        }

        /// <summary>
        /// Regex-only phone check, with no e-mail dependency and no IsBusy write; EmailIsValid uses
        /// it as its phone half.
        /// </summary>
        bool phoneIsValid
        {
            get
            {
                if (string.IsNullOrEmpty(PhoneNumber))
                {
                    return false;
                }

                Regex regexp = new Regex(phoneRegex);
                return regexp.IsMatch(PhoneNumber);
            }
        }

        /// <summary>
        /// Lower-cases the address first so capital letters pass the regex, which lists only a-z.
        /// PhoneIsValid uses this as its e-mail half, with no IsBusy write.
        /// </summary>
        bool emailIsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Email))
                {
                    return false;
                }

                Regex regexp = new Regex(emailRegex);
                return regexp.IsMatch(Email.ToLower());
            }
        }

        /// <summary>
        /// Gives the same combined result as PhoneIsValid, reached from the e-mail side, and
        /// likewise writes IsBusy.
        /// </summary>
        public bool EmailIsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Email))
                {
                    return false;
                }

                Regex regexp = new Regex(emailRegex);
                var isValid = regexp.IsMatch(Email.ToLower());
                if (isValid == true)
                    isValid = phoneIsValid;

                IsBusy = !isValid;

                return isValid;
            }
        }

        public bool PinIsValid
        {
            get
            {
                if (string.IsNullOrEmpty(Pin))
                {
                    return false;
                }

                Regex regexp = new Regex(pinRegex);
                return regexp.IsMatch(Pin);
            }
        }

        private bool CanRegister()
        {
            // Short-circuits left to right, so PhoneIsValid and EmailIsValid, whose getters write
            // IsBusy, run only when IsNotBusy and the name check pass. Checking can-execute can
            // therefore change the busy flag itself.
            return IsNotBusy && NameIsValid && PhoneIsValid && EmailIsValid;
        }

        public bool CanClickConfirm
        {
            get
            {
                return CanConfirm();
            }
        }

        private bool CanConfirm()
        {
            // Requires a six-digit PIN and a not-busy state; the PIN getter has no side effects.
            return IsNotBusy && PinIsValid;
        }

        private async Task StartRegister()
        {
            // Stops a second tap from pushing another page while the first push is still awaited.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            await Navigation.PushModalAsync(App.Context.Resolve<RegisterPage>());
            IsBusy = false;
            IsNotBusy = false;
        }

        private async Task AskForSettings()
        {
            if (IsBusy)
            {
                return;
            }
            // Reached through GotoSettingsPageCommand, which runs only while CanRegister holds.
            IsBusy = true;


            await Navigation.PushModalAsync(App.Context.Resolve<GartaVan.View.Settings>());
            IsBusy = false;
        }

        private async Task Register()
        {
            if (IsBusy)
            {
                return;
            }

            // Without a connection, a five-second error toast is shown and nothing is sent or
            // changed.
            if (!App.Connectivity.IsConnected)
            {
                await App.Notificator.Notify(ToastNotificationType.Error,
                                     L10n.Localize("NoConnectionTitle"),
                                    L10n.Localize("NoConnectionAvailable"), TimeSpan.FromSeconds(5));
                return;
            }

            // Stored in lower case to match the form the e-mail validation checked. Done before
            // IsBusy is set, as the e-mail setter's validity check writes IsBusy.
            Email = Email.ToLower();

            IsBusy = true;

            // Local id made of the UTC tick count, an underscore and the phone number. For
            // example, ticks 123 and "+358401234567" give "123_+358401234567". It is replaced by
            // the service's id on success.
            RegisterationId = DateTime.UtcNow.Ticks + "_" + PhoneNumber;

            // OffsetMinutes is the offset in whole minutes, so +02:00 becomes 120 and -03:30
            // becomes -210.
            var dto = new UserRegisterationRequestDTO
            {
                Id = RegisterationId,
                Name = Name,
                Email = Email,
                PhoneNumber = PhoneNumber,
                Agreement = App.AppAgreement,
                CountryCode = CountryCode,
                LanguageCode = LanguageCode,
                OS = OS,
                OSVersion = OSVersion,
                DeviceIdiom = DeviceIdiom,
                DeviceId = DeviceId,
                NotificationId = NotificationId,
                OffsetMinutes = (int)Offset.TotalMinutes,
                TimeZone = TimeZone,
                Model = Model,
                AllowPush = AllowPushMessages,
                ReceiptToEmail = AllowReceiptToEmail,
                AllowShowPhoneNumber = AllowShowPhoneNumber,
                AppVersion = AppVersion
            };

            // A null result counts as failure and shows an error toast instead of opening the
            // confirmation page.
            UserRegisterationResultDTO result = await userService.RegisterUser(dto);

            if (result != null)
            {
                // Keeps the id returned by the service, which ValidatePin later sends with the
                // PIN.
                RegisterationId = result.Id;

                await Navigation.PushModalAsync(App.Context.Resolve<Confirmation>());
            }
            else
            {
                await App.Notificator.Notify(ToastNotificationType.Error,
                    L10n.Localize("Error"),
                    L10n.Localize("SomethingWrong"), TimeSpan.FromSeconds(5));
            }

            // Cleared after either branch so the commands can run again.
            IsBusy = false;
        }

        private async Task ValidatePin()
        {

            // Re-checks the PIN even though the command gate does, since Execute can be called
            // regardless of CanExecute.
            if (IsBusy || !PinIsValid)
            {
                return;
            }


            if (!App.Connectivity.IsConnected)
            {
                await App.Notificator.Notify(ToastNotificationType.Error,
                                                 L10n.Localize("NoConnectionTitle"),
                                                L10n.Localize("NoConnectionAvailable"), TimeSpan.FromSeconds(5));
                return;
            }
            IsBusy = true;


            // Pairs the id kept from Register with the phone and PIN. If the last registration got
            // a null result, this is still the local tick-based id.
            var dto = new AuthRequestDTO
            {
                Id = RegisterationId,
                PhoneNumber = PhoneNumber,
                Pin = Pin
            };

            var result = await userService.ValidatePin(dto);
            if (result == true)
            {

                // On a true result the app moves to the map page with no argument; a false result
                // leaves the user here with an error toast.
                App.GotoMapViewPage(null);
            }
            else
            {
                await App.Notificator.Notify(ToastNotificationType.Error,
                                                            L10n.Localize("IncorrectPin"),
                                                           L10n.Localize("CheckPin"), TimeSpan.FromSeconds(5));
            }
            IsBusy = false;

        }

        /// <summary>
        /// Maps a few dialling prefixes to two-letter region codes, checked in order, so
        /// "+358401234567" gives "FI". Any other prefix returns the first four characters instead:
        /// "+4412345678" gives "+441", which is not a region code.
        /// </summary>
        private string SimCountryCode
        {
            get
            {
                if (PhoneNumber.StartsWith("+358"))
                {
                    return "FI";
                }
                if (PhoneNumber.StartsWith("+46"))
                {
                    return "SE";
                }
                if (PhoneNumber.StartsWith("+372"))
                {
                    return "EE";
                }
                if (PhoneNumber.StartsWith("+47"))
                {
                    return "NO";
                }
                if (PhoneNumber.StartsWith("+33"))
                {
                    return "FR";
                }
                return PhoneNumber.Substring(0, 4);
            }
        }
    }
}
