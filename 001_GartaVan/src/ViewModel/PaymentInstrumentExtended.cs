/*
 * Wraps one PaymentInstrument for the payment settings screen and adds state the model lacks: a
 * default flag, a balance, visibility and enabled flags, and overrides for text and description.
 * Color, icon, description and whether the instrument can be default are computed from the wrapped
 * instrument's status and expiry on each read, so assigning Paymentinstrument raises change events
 * for all of them at once. Setting IsDefault to true reports the instrument to the parent
 * PaymentSettingsViewModel through UpdateDefault.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GartaVan.Annotations;
using GartaVan.Model;
using GartaVan.Services;

namespace GartaVan.ViewModel
{
    public class PaymentInstrumentExtended : INotifyPropertyChanged
    {
        /// <summary>
        /// Owner that is told when this item becomes the default.
        /// </summary>
        private readonly PaymentSettingsViewModel parent;
        private PaymentInstrument paymentInstrument;

        private bool isDefault;
        private double balance;

        private bool defaultSwitchIsVisible;

        private bool isEnabled;
        private string text;
        private string description;

        /// <summary>
        /// A new item starts with its default switch visible and enabled; the wrapped instrument is
        /// assigned afterwards through Paymentinstrument.
        /// </summary>
        public PaymentInstrumentExtended(PaymentSettingsViewModel parent)
        {
            this.parent = parent;
            DefaultSwitchIsVisible = true;
            IsEnabled = true;
        }

        /// <summary>
        /// Maps a payment function to an icon file. Two functions share staticprice.png and two
        /// share card_payment.png, and any value not listed returns null.
        /// </summary>
        public static string GetInstrumentIcon(AllowedPaymentfunctions function)
        {
            string result = null;
            switch (function)
            {
                case AllowedPaymentfunctions.PayInTaxi:
                    result = "payattaxi.png";
                    break;
                case AllowedPaymentfunctions.PayUsingFixedPrice:
                    result = "staticprice.png";
                    break;
                case AllowedPaymentfunctions.PrePayBooking:
                    result = "card_payment.png";
                    break;
                case AllowedPaymentfunctions.RecurringPayment:
                    result = "staticprice.png";
                    break;
                case AllowedPaymentfunctions.SoteRecurringPayment:
                    result = "card_payment.png";
                    break;
                case AllowedPaymentfunctions.KelaPayment:
                    result = "kela.png";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Assigning a different instrument raises changes for every value derived from it. Those
        /// getters read the instrument without a null check, so it must be set before they are
        /// read.
        /// </summary>
        public PaymentInstrument Paymentinstrument
        {
            get => paymentInstrument;
            set
            {
                if (object.Equals(paymentInstrument, value))
                {
                    return;
                }

                paymentInstrument = value;
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(Color));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(HasDescription));
                OnPropertyChanged(nameof(HasNoDescription));
                OnPropertyChanged(nameof(CanBeDefault));
                OnPropertyChanged(nameof(Paymentinstrument));
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(BalanceText));
                OnPropertyChanged(nameof(IsDefault));
                OnPropertyChanged(nameof(SelectionIcon));
            }
        }

        /// <summary>
        /// Uses the instrument's own selection icon when it has one, otherwise the regular Icon.
        /// </summary>
        public string SelectionIcon => !string.IsNullOrEmpty(Paymentinstrument.SelectionIconSource) ? Paymentinstrument.SelectionIconSource : Icon;

        /// <summary>
        /// Only a change to true calls parent.UpdateDefault, and it does so before the change
        /// event; clearing the flag only raises the event.
        /// </summary>
        public bool IsDefault
        {
            get => isDefault;
            set
            {
                if (isDefault == value)
                {
                    return;
                }

                isDefault = value;
                if (isDefault)
                {
                    parent.UpdateDefault(Paymentinstrument);
                }
                OnPropertyChanged(nameof(IsDefault));
            }
        }

        public double Balance
        {
            get => balance;
            set
            {
                if (balance == value)
                {
                    return;
                }

                balance = value;
                OnPropertyChanged(nameof(BalanceText));
                OnPropertyChanged(nameof(Balance));
            }
        }

        /// <summary>
        /// Empty for a zero or negative balance; otherwise the balance is formatted with the
        /// current culture.
        /// </summary>
        public string BalanceText => Balance > 0 ? string.Format("{0}", balance) : "";

        public bool DefaultSwitchIsVisible
        {
            get => defaultSwitchIsVisible;
            set
            {
                if (defaultSwitchIsVisible == value)
                {
                    return;
                }

                defaultSwitchIsVisible = value;
                OnPropertyChanged(nameof(DefaultSwitchIsVisible));
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }

                isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// A non-empty override set here wins; assigning null or an empty string falls back to the
        /// instrument's Text.
        /// </summary>
        public string Text
        {
            get => !string.IsNullOrEmpty(text) ? text : Paymentinstrument.Text;
            set
            {
                if (string.Equals(text, value, StringComparison.Ordinal))
                {
                    return;
                }

                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public string Icon => Paymentinstrument.IconSource;

        /// <summary>
        /// Status picks a color first, and an expiry in the past then forces "#c62828" whatever the
        /// status, so a Blocked instrument that has expired shows "#c62828" rather than "#fdaa29".
        /// </summary>
        public string Color
        {
            get
            {
                string color = "#677175";
                switch (paymentInstrument.Status)
                {
                    case PaymentInstrumentStatus.Blocked:
                        color = "#fdaa29";
                        break;
                    case PaymentInstrumentStatus.Disabled:
                    case PaymentInstrumentStatus.Deleted:
                        color = "#c62828";
                        break;
                    default:
                        color = "#677175";
                        break;
                }

                if (paymentInstrument.ExpireDateTime < DateTimeOffset.Now)
                {
                    color = "#c62828";
                }

                return color;
            }
        }

        public bool HasDescription => !string.IsNullOrWhiteSpace(Description);

        public bool HasNoDescription => !HasDescription;

        /// <summary>
        /// Any instrument with a description, whether set here or derived from a blocked, deleted,
        /// disabled or expired state, cannot be made default.
        /// </summary>
        public bool CanBeDefault => HasNoDescription;

        /// <summary>
        /// A non-empty explicit description wins. Otherwise one is derived: blocked, deleted or
        /// disabled status gives its localized text, any other status gives none, and a past expiry
        /// replaces either with the expired text.
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(description))
                {
                    string desc = "";

                    switch (paymentInstrument.Status)
                    {
                        case PaymentInstrumentStatus.Blocked:
                            desc = L10n.Localize("PaymentInstrumentBlockedDesc");
                            break;
                        case PaymentInstrumentStatus.Deleted:
                            desc = L10n.Localize("PaymentInstrumentDeletedDesc");
                            break;
                        case PaymentInstrumentStatus.Disabled:
                            desc = L10n.Localize("PaymentInstrumentDisabledDesc");
                            break;
                    }

                    if (paymentInstrument.ExpireDateTime < DateTimeOffset.Now)
                    {
                        desc = L10n.Localize("PaymentInstrumentExpiredDesc");
                    }

                    return desc;
                }

                return description;
            }
            // Setting also raises HasDescription, HasNoDescription and CanBeDefault, since all
            // three derive from Description.
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }

                description = value;
                OnPropertyChanged(nameof(HasDescription));
                OnPropertyChanged(nameof(HasNoDescription));
                OnPropertyChanged(nameof(CanBeDefault));
                OnPropertyChanged(nameof(Description));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed; every call
        /// in this class passes the name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
