// Stand-in for Plugin.Geolocator (Xam.Plugin.Geolocator, which no registry serves): the phone's
// GPS. It reports the position the host set, and raises PositionChanged to listeners when the
// host moves it; the host can also turn location off.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.Now;
        }

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static bool IsSupported => true;

        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        Position position = new Position(0, 0) { Accuracy = 5 };

        public double DesiredAccuracy { get; set; }
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled { get; set; } = true;
        public bool IsListening { get; private set; }

        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<PositionErrorEventArgs> PositionError;

        /// <summary>
        /// Timeout, token and heading are ignored: the stored position comes back at once, where
        /// the plugin waits for a fix.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            if (!IsGeolocationEnabled)
                throw new InvalidOperationException("Location is turned off");
            return Task.FromResult(position);
        }

        /// <summary>
        /// The time and distance limits are ignored, so MoveTo raises PositionChanged for every
        /// move, however small, and PositionError is never raised.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            IsListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// The host's `gps LAT LON`: the phone is now here.
        /// </summary>
        public void MoveTo(double latitude, double longitude)
        {
            position = new Position(latitude, longitude) { Accuracy = 5 };
            if (IsListening && IsGeolocationEnabled)
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }
    }
}
