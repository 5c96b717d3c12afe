/*
 * Removes any non-digit character from an Entry as it is typed. Attaching subscribes to
 * TextChanged, detaching unsubscribes, and the handler rewrites the text with its digits only.
 */
using System.Linq;
using Xamarin.Forms;

namespace GartaVan.View.Behaviors
{
    /// <summary>
    /// Keeps the PIN entry to digits: any other character typed is dropped.
    /// </summary>
    public class NumericPinBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private static void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Writing Text raises TextChanged again, but that second pass finds only digits and
            // stops. Example: "12a3" becomes "123". Null or empty text is left alone.
            if (!string.IsNullOrEmpty(e.NewTextValue) && !e.NewTextValue.All(char.IsDigit))
            {
                ((Entry)sender).Text = new string(e.NewTextValue.Where(char.IsDigit).ToArray());
            }
        }
    }
}
