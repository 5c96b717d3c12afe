using System;
using System.Globalization;
using System.Threading;

using GartaVan.Droid;
using GartaVan.Helpers;
using GartaVan.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Localize))]
namespace GartaVan.Droid
{
    public class Localize : ILocalize
    {
        public void SetLocale(CultureInfo ci)
        {
            // Culture and UI culture are both set, so formatting and resource lookup follow the
            // same culture; other threads keep theirs.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var netLanguage = "en";
            var javaLocale = Java.Util.Locale.Default;
            // Java writes locales as en_GB and .NET as en-GB, so the underscore becomes a hyphen
            // before mapping.
            netLanguage = AndroidToDotnetLanguage(javaLocale.ToString().Replace("_", "-"));


            CultureInfo ci = null;
            try
            {
                ci = new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    var platCulture = new PlatformCulture(netLanguage); // Culture doesn't exist - make one from the list of platform langs
                    var dotnetLanguage = ToDotnetFallbackLanguage(platCulture);

                    ci = new CultureInfo(dotnetLanguage);
                }
                catch (CultureNotFoundException)
                {
                    // just in case it's a Xamarin-only language
                    ci = new CultureInfo("en");
                }
            }
            return ci;
        }

        string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;

            //certain languages need to be converted to CultureInfo equivalent
            switch (androidLanguage)
            {
                // English locales for Finland, Sweden, Estonia and Norway become neutral en; every
                // other string passes through unchanged.
                case "en-FI":
                case "en-SE":
                case "en-EE":
                case "en-NO":
                    netLanguage = "en";
                    break;
            }
           
            return netLanguage;
        }

        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            string netLanguage = platCulture.LanguageCode;
            // Listed language codes become a full regional culture, for example fi gives fi-FI;
            // unlisted codes are returned as they are and may still fail.
            switch (platCulture.LanguageCode)
            {
                case "en":
                    netLanguage = "en-GB";
                    break;
                case "sv":
                    netLanguage = "sv-SE";
                    break;
                case "fi":
                    netLanguage = "fi-FI";

                    break;
                case "et":
                    netLanguage = "et-EE";

                    break;
                case "nn":
                    netLanguage = "nn-NO";
                    break;
            }

            return netLanguage;
        }
    }
}
