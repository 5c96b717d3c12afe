/*
 * Builds the user menu as nine UserMenuItem entries, each with a localized title, a one-letter
 * Icon string and an Image name. Each call makes a new list and localizes the titles anew, so
 * callers may change the list freely.
 */
using System.Collections.Generic;
using GartaVan.Services;

namespace GartaVan.Helpers
{
    public class UserMenuHelper
    {
        public static IList<UserMenuItem> GetUserMenuItems()
        {
            // Entries appear in the returned list in the order written here, with the new-order
            // item last.
            return new List<UserMenuItem>
            {
                new UserMenuItem { Title = L10n.Localize("PaymenInstruments"),Icon="q",Image="icons8_US_Dollar_100px" },
                new UserMenuItem { Title = L10n.Localize("AddressBook"), Icon = "c", Image = "icons8_Address_Book_100px"},
                new UserMenuItem { Title = L10n.Localize("OrderHistory"),Icon="r", Image = "icons8_Order_History_100px" },
                new UserMenuItem { Title = L10n.Localize("Feedback"),Icon="t", Image="icons8_Feedback_100px"},
                new UserMenuItem { Title = L10n.Localize("Share"), Icon="n", Image="icons8_Share_100px"},
                new UserMenuItem { Title = L10n.Localize("Notifications"),Icon="s",Image="icons8_Notification_100px"},
                new UserMenuItem { Title =  L10n.Localize("Configuration"),Icon="i", Image = "icons8_Settings_100px" },
                new UserMenuItem { Title = L10n.Localize("About"),Icon="b",Image="icons8_Info_100px" },
                new UserMenuItem { Title= L10n.Localize("UserMenuNewOrder"),Icon="p",Image="icons8_Add_100px"}
            };
        }
    }
}
