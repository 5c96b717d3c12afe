/*
 * Map subclass that adds a tap event, a refresh flag and a bindable list of custom pins. Tap
 * positions come in through the public OnTap, are wrapped in MapTapEventArgs and raised as Tapped.
 * RefreshRequired and CustomPins raise PropertyChanged only when their value changes. UpsertPin
 * replaces any pin of the same CustomPinType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace GartaVan.Helpers
{
    /// <summary>
    /// Extended map that supports custom pins
    /// </summary>
    public class ExtMap : Map
    {
        /// <summary>
        /// Triggered when map is tapped.
        /// </summary>
        public event EventHandler<MapTapEventArgs> Tapped;

        public bool RefreshRequired
        {
            get => refreshRequired;
            set
            {
                if (refreshRequired == value)
                    return;
                refreshRequired = value;
                OnPropertyChanged(nameof(RefreshRequired));
            }
        }

        bool refreshRequired;

        public List<CustomPin> CustomPins
        {
            get { return customPins; }
            set
            {
                // Equals on two lists compares references, so assigning the same list instance
                // raises nothing even if its contents changed.
                if (Equals(CustomPins, value))
                    return;
                customPins = value;
                OnPropertyChanged(nameof(CustomPins));
            }
        }

        private List<CustomPin> customPins = new List<CustomPin>();

        public ExtMap()
        {
        }

        public ExtMap(MapSpan region) : base(region)
        {
        }

        public void OnTap(Position coordinate)
        {
            OnTap(new MapTapEventArgs { Position = coordinate });
        }

        protected virtual void OnTap(MapTapEventArgs e)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot cause a NullReferenceException.
            var handler = Tapped;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Inserts the pin, replacing any existing pin of the same type.
        /// </summary>
        public void UpsertPin(CustomPin pin)
        {
            var existingPin = CustomPins.FirstOrDefault(p => p.CustomPinType == pin.CustomPinType);
            if (existingPin != null)
            {
                CustomPins.Remove(existingPin);
            }

            CustomPins.Add(pin);
            // The list is edited in place, so the CustomPins setter never runs; PropertyChanged is
            // raised here under the name UpsertPin. Only the first pin with a matching type is
            // removed, and the new pin is appended at the end.
            OnPropertyChanged(nameof(UpsertPin));
        }
    }
}
