/*
 * Renders ExtMap on Android with a Google map that forwards taps and long presses to the element's
 * OnTap and draws its CustomPins as markers with an icon per pin type. OnElementChanged unhooks
 * handlers from any earlier map and asks for the map asynchronously; OnMapReady keeps it in _map,
 * hooks the handlers and then runs the base renderer's own map-ready code by reflection. Later
 * property changes hide the zoom and my-location buttons and redraw every pin.
 */
using System;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Android.Gms.Maps;
using System.Collections.Generic;
using GartaVan.Helpers;
using Android.Content;
using GartaVan.Droid;
using System.Reflection;
using Android.Gms.Maps.Model;
using Microsoft.AppCenter.Analytics;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtMap), typeof(TaxiApp.Android.View.ExtMapRenderer))]
namespace TaxiApp.Android.View
{
    public class ExtMapRenderer : MapRenderer, IOnMapReadyCallback

 
    {
        
        #region Constant Fields
        /// <summary>
        /// Native map from the latest OnMapReady callback; null until then, and the methods that
        /// use it afterwards check for null first.
        /// </summary>
        GoogleMap _map;
        #endregion

        #region Constructors
        public ExtMapRenderer(Context ctx) : base(ctx)
        {
          
        }
        #endregion

        #region Override Methods
        public void OnMapReady(GoogleMap googleMap)
        {
            _map = googleMap;
            // Reserves 200 pixels at top and bottom; the map keeps its own controls and camera
            // centre inside the remaining band.
            _map.SetPadding(0, 200, 0, 200);
            try           
            {
                if (_map != null) 
                {
                    
                    // The base renderer also asks for the map with this renderer as callback, so
                    // this runs twice; the handlers are attached once.
                    _map.MapLongClick -= MapOnMapLongClick;
                    _map.MapLongClick += MapOnMapLongClick;
                    _map.MapClick -= googleMap_MapClick;
                    _map.MapClick += googleMap_MapClick;
                }
            }
            catch (Exception ex)
            {
                // A failure hooking up the taps is logged to App Center and does not stop
                // the base call below.
                Analytics.TrackEvent("ExtMapRenderer.OnMapReady()", new Dictionary<string, string> {{"Exception", ex.Message}, { "StackTrace", ex.StackTrace } });
            }
            // This class reimplements IOnMapReadyCallback, so the callback lands here instead of
            // in MapRenderer's own implementation, which is private and is reached only through
            // this reflection call.
            InvokeOnMapReadyBaseClassHack(googleMap);
        }

        /// <summary>
        /// Searches only private, final instance methods declared on MapRenderer itself, taking the
        /// first named exactly OnMapReady or ending in .OnMapReady, the form an explicit interface
        /// implementation's name takes; if none matches, nothing is called and no error is raised.
        /// </summary>
        void InvokeOnMapReadyBaseClassHack(GoogleMap googleMap)
        {
            MethodInfo onMapReadyMethodInfo = null;
            Type baseType = typeof(MapRenderer);

            // Loop over the methods to find the one we're looking for 
            foreach (MethodInfo methodInfo in baseType.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // Find the private method 
                if (methodInfo.IsFinal && methodInfo.IsPrivate)
                {
                    // Prefer that which is called "OnMapReady" 
                    if (String.Equals(methodInfo.Name, "OnMapReady",
                         StringComparison.Ordinal))
                    {
                        onMapReadyMethodInfo = methodInfo;
                        break;
                    }

                    // Accept that which has a name which ends with the name we want; 
                    // (this will match Foo.Bar.MapRenderer.OnMapReady 
                    // for example 
                    if (methodInfo.Name.EndsWith(".OnMapReady",
                         StringComparison.Ordinal))
                    {
                        onMapReadyMethodInfo = methodInfo;
                        break;
                    }
                }
            }

            // Check to make sure we found it; 
            if (onMapReadyMethodInfo != null)
            {
                // The target is this renderer, so the base code works on this instance's state; an
                // exception thrown inside it comes back wrapped in a TargetInvocationException.
                onMapReadyMethodInfo.Invoke(this, new object[] { googleMap });
            }
        }

        /// <summary>
        /// Reports the pressed position to the element and then redraws all pins from CustomPins; a
        /// plain tap reports the position only and leaves redrawing to the next property change.
        /// </summary>
        private void MapOnMapLongClick(object sender, GoogleMap.MapLongClickEventArgs e)
        {
            ((ExtMap)Element).OnTap(new Position(e.Point.Latitude, e.Point.Longitude));
            RenderPins();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
          
            // Detaching before the base call stops a map from an earlier element from still
            // raising taps; OnMapReady attaches the handlers again once the new map arrives.
            if (_map != null)
            {
                _map.MapLongClick -= MapOnMapLongClick;
                _map.MapClick -= googleMap_MapClick;
            }
            base.OnElementChanged(e);
            if (Control != null)
            {
                // The map is delivered later through OnMapReady on this renderer, not returned
                // here.
                Control.GetMapAsync(this);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);          

            if (_map != null)
            {
                // Applied on every property change, so these buttons stay hidden even if something
                // else turns them back on.
                _map.UiSettings.ZoomControlsEnabled = false;                
                _map.UiSettings.MyLocationButtonEnabled = false;
                RenderPins();
            }
        }
        #endregion
        #region Other Methods
        private void RenderPins()
        {
            if (_map != null)
            {
                // Clear removes every marker and shape on the map, including any the base renderer
                // added, before the custom pins are added back in list order.
                _map.Clear();
                var pins = ((ExtMap)Element).CustomPins;

                foreach (var pin in pins)
                {
                    MarkerOptions marker = new MarkerOptions();
                    marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
                    marker.SetTitle(pin.Label);
                    // A pin whose type is none of the three checked here keeps the default marker
                    // icon.
                    if (pin.CustomPinType == CustomPinType.PickupAddress)
                    {
                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.warning));
                    }
                    else if (pin.CustomPinType == CustomPinType.Taxi)
                    {
                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.your_location_pin));
                    }

                    else if (pin.CustomPinType == CustomPinType.DestinationAddress)
                    {
                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.destination_location_pin));
                    }
                    
                    _map.AddMarker(marker);
                }
            }
        }

        void googleMap_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            ((ExtMap)Element).OnTap(new Position(e.Point.Latitude, e.Point.Longitude));
        }
        #endregion
    }
}
