// Stand-in for Plugin.Geolocator (not served by any registry): the phone's GPS. The last known
// position is the one the phone was last given through GeolocatorImplementation.LastKnownPosition
// (the host sets it, as a GPS fix would); before that there is no fix and the answer is null.
using System;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// A position on the earth in degrees.
    /// </summary>
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>
    /// Options for listening; none are used by the stand-in.
    /// </summary>
    public class ListenerSettings
    {
    }

    /// <summary>
    /// The phone's GPS.
    /// </summary>
    public interface IGeolocator
    {
        /// <summary>
        /// True between StartListeningAsync and StopListeningAsync.
        /// </summary>
        bool IsListening { get; }

        /// <summary>
        /// Starts listening for position updates; false when already listening.
        /// </summary>
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);

        /// <summary>
        /// Stops listening; false when not listening.
        /// </summary>
        Task<bool> StopListeningAsync();

        /// <summary>
        /// The last position the phone had, or null when it has had no fix.
        /// </summary>
        Task<Position> GetLastKnownLocationAsync();
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    /// <summary>
    /// GPS of the stand-in phone.
    /// </summary>
    public class GeolocatorImplementation : IGeolocator
    {
        private static readonly object Gate = new object();
        private static Position lastKnownPosition;

        /// <summary>
        /// The phone's last fix; set by the host to give the phone a position, null for none.
        /// A copy is kept, so later changes to the given object do not move the phone.
        /// </summary>
        public static Position LastKnownPosition
        {
            get
            {
                lock (Gate)
                {
                    return lastKnownPosition == null ? null : new Position(lastKnownPosition.Latitude, lastKnownPosition.Longitude);
                }
            }

            set
            {
                lock (Gate)
                {
                    lastKnownPosition = value == null ? null : new Position(value.Latitude, value.Longitude);
                }
            }
        }

        public bool IsListening { get; private set; }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            if (this.IsListening)
            {
                return Task.FromResult(false);
            }

            this.IsListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            if (!this.IsListening)
            {
                return Task.FromResult(false);
            }

            this.IsListening = false;
            return Task.FromResult(true);
        }

        public Task<Position> GetLastKnownLocationAsync()
        {
            return Task.FromResult(LastKnownPosition);
        }
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossGeolocator
    {
        private static readonly IGeolocator current = new GeolocatorImplementation();

        public static IGeolocator Current => current;
    }
}
