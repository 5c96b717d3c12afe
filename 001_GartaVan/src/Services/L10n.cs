/*
 * Looks up localized strings from the "GartaVan.AppResources" resources in this assembly. It uses
 * a culture read once from the platform ILocalize service and cached in a static field.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using GartaVan.Interfaces;
using Xamarin.Forms;

namespace GartaVan.Services
{
    public class L10n
    {
        static CultureInfo CurrentLocale;

        public static CultureInfo Locale()
        {
            if (CurrentLocale == null)
            {
                CurrentLocale = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
            return CurrentLocale;
        }

        public static string Localize(string key)
        {
            CultureInfo ci = Locale();
            string translatedString;
            string resourceName = "GartaVan.AppResources";
            try
            {
                ResourceManager resourceManager = new ResourceManager(resourceName, typeof(L10n).GetTypeInfo().Assembly);
                // GetString returns null for a key missing from an existing resource set; only a
                // thrown exception falls back to the key.
                translatedString = resourceManager.GetString(key, ci);
            }
            catch (Exception)
            {
                translatedString = key;
            }
            return translatedString;
        }
    }
}
