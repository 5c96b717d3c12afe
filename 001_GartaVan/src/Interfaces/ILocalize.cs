/*
 * Reads and sets the CultureInfo used for localized text.
 */
using System.Globalization;

namespace GartaVan.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo ();
        void SetLocale (CultureInfo ci);
    }
}
