// Stand-in for Xamarin.Forms.Maps (not served by any registry): the map control and its value
// types. There is no map tile or geocoding service here, so the map keeps the region it was moved to
// and the geocoder finds no positions.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// Kind of map shown.
    /// </summary>
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    /// <summary>
    /// A position on the earth in degrees.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// A length on the map.
    /// </summary>
    public struct Distance
    {
        public Distance(double meters)
        {
            this.Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => this.Meters / 1000;

        public static Distance FromKilometers(double kilometers)
        {
            return new Distance(kilometers * 1000);
        }
    }

    /// <summary>
    /// A region of the map: a centre and a radius around it.
    /// </summary>
    public sealed class MapSpan
    {
        public MapSpan(Position center, Distance radius)
        {
            this.Center = center;
            this.Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    /// <summary>
    /// A map view.
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        private MapSpan visibleRegion;

        public Map()
        {
        }

        public Map(MapSpan region)
        {
            this.MoveToRegion(region);
        }

        /// <summary>
        /// Whether the user's own position is shown.
        /// </summary>
        public bool IsShowingUser
        {
            get => (bool)this.GetValue(IsShowingUserProperty);
            set => this.SetValue(IsShowingUserProperty, value);
        }

        public MapType MapType
        {
            get => (MapType)this.GetValue(MapTypeProperty);
            set => this.SetValue(MapTypeProperty, value);
        }

        /// <summary>
        /// The region shown; null until the map has been moved.
        /// </summary>
        public MapSpan VisibleRegion
        {
            get => this.visibleRegion;
            private set
            {
                this.visibleRegion = value;
                this.OnPropertyChanged(nameof(this.VisibleRegion));
            }
        }

        /// <summary>
        /// Shows the region.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
            {
                throw new ArgumentNullException(nameof(mapSpan));
            }

            this.VisibleRegion = mapSpan;
        }
    }

    /// <summary>
    /// Turns addresses into positions.
    /// </summary>
    public class Geocoder
    {
        /// <summary>
        /// No geocoding service is reachable here, so no position is found for any address.
        /// </summary>
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            return Task.FromResult<IEnumerable<Position>>(new List<Position>());
        }
    }
}
