/*
 * Shape of one Google place details result: address components, formatted address, geometry, name,
 * place id and a list of type strings, all settable.
 */
using System.Collections.Generic;

namespace GartaVan.PlacesApi.Google.Places
{
    public interface IGoogleDetailsResultItem
    {
        AddressComponent[] AddressComponents { get; set; }
        string FormattedAddress { get; set; }
        Geometry Geometry { get; set; }
        string Name { get; set; }
        string PlaceId { get; set; }
        List<string> Types { get; set; }
    }
}
