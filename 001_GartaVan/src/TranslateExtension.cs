using System;
using GartaVan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GartaVan
{
    /// <summary>
    /// XAML markup extension that shows the translated text of a key, e.g.
    /// {i18n:Translate WelcomeLabel} or {i18n:Translate Text=WelcomeLabel}. The lookup is the one
    /// L10n.Localize does for code.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return string.Empty;
            }
            return L10n.Localize(Text);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
