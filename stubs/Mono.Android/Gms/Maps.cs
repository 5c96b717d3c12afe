// Stand-in for Google Maps on Android (not served by any registry; no map tiles here) and for
// Xamarin.Forms.Maps' Android renderer. A map is the state set on it: its markers, padding and UI
// settings. A host taps the map with GoogleMap.Click / LongClick, which raise MapClick / MapLongClick
// as a touch on a phone would; the renderer of a Forms map is found with
// Xamarin.Forms.Platform.Android.Platform.GetRenderer(map), its MapView is Control and MapView.Map is
// the GoogleMap.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Maps.Map), typeof(Xamarin.Forms.Maps.Android.MapRenderer))]

namespace Android.Gms.Maps.Model
{
    /// <summary>
    /// A point in degrees; latitude is kept within -90..90 and longitude within -180..180.
    /// </summary>
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            this.Latitude = Math.Max(-90, Math.Min(90, latitude));
            this.Longitude = longitude >= -180 && longitude < 180 ? longitude : ((((longitude - 180) % 360) + 360) % 360) - 180;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => FormattableString.Invariant($"lat/lng: ({this.Latitude},{this.Longitude})");
    }

    /// <summary>
    /// A marker image: a drawable resource of the app, or the default marker.
    /// </summary>
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId)
        {
            this.ResourceId = resourceId;
        }

        /// <summary>
        /// The drawable resource id, 0 for the default marker.
        /// </summary>
        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId)
        {
            return new BitmapDescriptor(resourceId);
        }

        public static BitmapDescriptor DefaultMarker()
        {
            return new BitmapDescriptor(0);
        }
    }

    /// <summary>
    /// What a marker is to look like.
    /// </summary>
    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng latlng)
        {
            this.Position = latlng;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            this.Title = title;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor)
        {
            this.Icon = iconDescriptor;
            return this;
        }
    }

    /// <summary>
    /// A marker on the map.
    /// </summary>
    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            this.Position = options.Position;
            this.Title = options.Title;
            this.Icon = options.Icon ?? BitmapDescriptorFactory.DefaultMarker();
        }

        public LatLng Position { get; set; }

        public string Title { get; set; }

        public BitmapDescriptor Icon { get; }

        public override string ToString() => this.Title + " " + this.Position;
    }
}

namespace Android.Gms.Maps
{
    /// <summary>
    /// Told when a map is ready.
    /// </summary>
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>
    /// The map's on-screen controls.
    /// </summary>
    public sealed class UiSettings : Java.Lang.Object
    {
        internal UiSettings()
        {
        }

        public bool ZoomControlsEnabled { get; set; }

        public bool MyLocationButtonEnabled { get; set; } = true;
    }

    /// <summary>
    /// A Google map.
    /// </summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
        private readonly List<Marker> markers = new List<Marker>();

        internal GoogleMap()
        {
        }

        public event EventHandler<MapClickEventArgs> MapClick;

        public event EventHandler<MapLongClickEventArgs> MapLongClick;

        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>
        /// Whether the user's own position is shown.
        /// </summary>
        public bool MyLocationEnabled { get; set; }

        /// <summary>
        /// Padding (left, top, right, bottom) in pixels.
        /// </summary>
        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }

        /// <summary>
        /// The markers on the map, in the order they were added.
        /// </summary>
        public IReadOnlyList<Marker> Markers
        {
            get
            {
                lock (this.markers)
                {
                    return this.markers.ToList();
                }
            }
        }

        public Marker AddMarker(MarkerOptions options)
        {
            if (options?.Position == null)
            {
                throw new ArgumentException("no position in marker options");
            }

            var marker = new Marker(options);
            lock (this.markers)
            {
                this.markers.Add(marker);
            }

            return marker;
        }

        /// <summary>
        /// Removes every marker.
        /// </summary>
        public void Clear()
        {
            lock (this.markers)
            {
                this.markers.Clear();
            }
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            this.Padding = (left, top, right, bottom);
        }

        /// <summary>
        /// The user taps the map at the point.
        /// </summary>
        public void Click(LatLng point)
        {
            this.MapClick?.Invoke(this, new MapClickEventArgs(point));
        }

        /// <summary>
        /// The user presses and holds the map at the point.
        /// </summary>
        public void LongClick(LatLng point)
        {
            this.MapLongClick?.Invoke(this, new MapLongClickEventArgs(point));
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point)
            {
                this.Point = point;
            }

            public LatLng Point { get; }
        }

        public class MapLongClickEventArgs : EventArgs
        {
            public MapLongClickEventArgs(LatLng point)
            {
                this.Point = point;
            }

            public LatLng Point { get; }
        }
    }

    /// <summary>
    /// The view that shows a Google map.
    /// </summary>
    public class MapView : Android.Widget.FrameLayout
    {
        public MapView(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// The map this view shows.
        /// </summary>
        public GoogleMap Map { get; } = new GoogleMap();

        /// <summary>
        /// Hands the map to the callback on the main thread, as soon as it is ready.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            MainThread.Post(() => callback.OnMapReady(this.Map));
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    /// <summary>
    /// Shows a Forms map with a Google map: the map's IsShowingUser is its my-location layer.
    /// </summary>
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// The Google map, once it is ready.
        /// </summary>
        protected GoogleMap NativeMap { get; private set; }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            this.NativeMap = map;
            this.OnMapReady(map);
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
            if (this.Element != null)
            {
                map.MyLocationEnabled = this.Element.IsShowingUser;
                map.UiSettings.MyLocationButtonEnabled = this.Element.IsShowingUser;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && this.Control == null)
            {
                var mapView = new MapView(this.Context);
                this.SetNativeControl(mapView);
                mapView.GetMapAsync(this);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Map.IsShowingUserProperty.PropertyName && this.NativeMap != null)
            {
                this.NativeMap.MyLocationEnabled = this.Element.IsShowingUser;
                this.NativeMap.UiSettings.MyLocationButtonEnabled = this.Element.IsShowingUser;
            }
        }
    }
}

namespace Xamarin
{
    /// <summary>
    /// Android set-up of Xamarin.Forms.Maps.
    /// </summary>
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Google Play services (maps) are present on the stand-in phone; there is nothing else to
        /// set up, since no geocoding service is reachable here.
        /// </summary>
        public static void Init(Activity activity, global::Android.OS.Bundle bundle)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            IsInitialized = true;
        }
    }
}
