/*
 * Chooses a data template for each bound item: Address instances get AddressTemplate, and every
 * other item gets OrderTemplate.
 */
using Xamarin.Forms;
using GartaVan.Model;

namespace GartaVan.View
{
    public class AddressBookDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AddressTemplate { get; set; }
        public DataTemplate OrderTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var address = item as Address;

            // A null item also fails the as cast, so it gets OrderTemplate too.
            if (address == null)
            {
                return OrderTemplate;
            }

            return AddressTemplate;
        }
    }
}
