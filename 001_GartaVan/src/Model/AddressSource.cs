/*
 * Where an address came from, numbered 0 to 5, from Manual entry through Api with GPS.
 */
using System.Diagnostics.Contracts;
using GartaVan.Annotations;
using GartaVan.DTO;
using Xamarin.Forms;

namespace GartaVan.Model
{
    public enum AddressSource
    {
        Manual = 0,
        GeoCode = 1,
        GPS = 2,
        Map = 3,
        Api = 4,
        ApiWithGPS = 5,
    }
}
