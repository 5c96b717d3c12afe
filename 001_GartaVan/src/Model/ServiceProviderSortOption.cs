using Xamarin.Forms;
using System.Xml.Serialization;
using GartaVan.Annotations;
using Newtonsoft.Json;

namespace GartaVan.Model
{
    /// <summary>
    /// The values are implicit, so the order of the members defines their numbers.
    /// </summary>
    public enum ServiceProviderSortOption
    {
        Nearest,
        Price,
        Rating,
        Cars
    }
}
