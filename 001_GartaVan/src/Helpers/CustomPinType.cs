/*
 * Kinds of map pin; values run 0 to 2, then Taxi jumps to 4.
 */
using System.Diagnostics.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using GartaVan.Annotations;

namespace GartaVan.Helpers
{
    public enum CustomPinType
    {
        Unknown,
        PickupAddress,
        DestinationAddress,
        Taxi = 4
    }
}
