/*
 * Records the device's position in one of two modes chosen from settings: event mode reacts to
 * geolocator updates, and timer mode polls for a fix at a fixed interval. Both paths, and the
 * shipment visit path, build a LocationTrack and pass it to SaveLocation. SaveLocation first tries
 * a live update and inserts the track into Main.DB when that reports false. LastPosition is shared
 * by all three paths. StartListening needs loaded settings, and StopListening tears down whichever
 * mode is running.
 */
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Runner.Dispatch.Lannevel.ViewModels;
using System;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
namespace Runner.Dispatch.Lannevel.Shared
{
    public static class TrackLocation
    {
        /// <summary>
        /// Last fix seen by any path, null until the first fix arrives. The event handler compares
        /// against it to drop fixes that have not moved, and visits fall back to it when no live
        /// fix comes in time.
        /// </summary>
        private static Position LastPosition;
        public enum TrackingMode
        {
            EventBased,
            TimerBased
        }
        private static TrackingMode CurrentMode = TrackingMode.EventBased;
        /// <summary>
        /// True only while this class has its two handlers attached, so StartListening cannot
        /// attach them twice and StopListening detaches only what it attached.
        /// </summary>
        private static bool isSubscribed = false;
        public static async Task InitializeTrackingMode()
        {
            // Set mode based on setting
            var mode = Main.GetTrackingMode();

            // Any value other than "timer", null included, selects event mode. The interval read
            // here is in milliseconds, as System.Timers.Timer expects, and StartTimer replaces a
            // value of zero or less with 60000.
            if (mode == "timer")
            {
                CurrentMode = TrackingMode.TimerBased;
                TrackingInterval = Main.GetTrackingInterval();
            }
            else
            {
                CurrentMode = TrackingMode.EventBased;
            }
        }

        public static async Task StartListening()
        {
            // With no settings loaded the mode cannot be read, so nothing starts.
            if (Main.settings == null || Main.settings.Count == 0)
            {
                return;
            }
            await InitializeTrackingMode();

            if (CurrentMode == TrackingMode.EventBased)
            {
                // Returns early when the geolocator is already listening, even if other code
                // started it, so the handlers are never added twice.
                if (CrossGeolocator.Current.IsListening || isSubscribed)
                {
                    return;
                }
                // Updates come at most once a second and only after moving 100 metres, with
                // heading included.
                await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(1), 100, true);
                CrossGeolocator.Current.PositionChanged += PositionChanged;
                CrossGeolocator.Current.PositionError += PositionError;
                isSubscribed = true;
            }
            else if (CurrentMode == TrackingMode.TimerBased)
            {
                StartTimer();
            }

        }

        /// <summary>
        /// Returns null on any failure, timeout included, so that the timer loop can skip the cycle
        /// and keep running, and a visit can fall back to the last known position.
        /// </summary>
        private static async Task<Position> TryGetLivePositionAsync(int timeoutSeconds = 5)
        {
            try
            {
                // The token cancels after timeoutSeconds while the request itself allows 10
                // seconds, so the shorter limit wins: 5 seconds from the timer, 1 from a visit.
                // Cancellation surfaces as an exception and becomes null below.
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));

                return await CrossGeolocator.Current.GetPositionAsync(
                    TimeSpan.FromSeconds(10),
                    cts.Token,
                    true);
            }
            catch
            {
                return null;
            }
        }

        private static Timer SaveTimer;
        private static int TrackingInterval = 60000;

        private static void StartTimer()
        {
            // A running timer is kept as it is, so a repeated StartListening does not add a second
            // one; StopTimer clears the field to allow a restart.
            if (SaveTimer != null) return;
            if (TrackingInterval <= 0)
            {
                TrackingInterval = 60000; // default 1 minute
            }
            SaveTimer = new Timer(TrackingInterval);
            // The handler is async void, so every failure is caught inside it rather than left to
            // propagate from the timer thread.
            SaveTimer.Elapsed += async (sender, args) =>
            {
                try
                {
                    var pos = await TryGetLivePositionAsync(5); // 5s timeout

                    if (pos == null)
                    {
                        // Skip saving this cycle
                        return;
                    }

                    // update last known
                    LastPosition = pos;

                    await SaveLocation(new LocationTrack
                    {
                        Latitude = pos.Latitude,
                        Longitude = pos.Longitude,
                        TransDate = pos.Timestamp.DateTime,
                        Heading = pos.Heading,
                        Speed = pos.Speed,
                        Accuracy = pos.Accuracy,
                        Altitude = pos.Altitude,
                        AltitudeAccuracy = pos.AltitudeAccuracy,
                        Serial = Main.GetSerial(),
                    });
                }
                catch (OperationCanceledException)
                {
                    // skip cycle silently
                }
                catch (Exception)
                {
                    // do not let exceptions crash the timer
                }
            };

            // With AutoReset the timer fires every interval whether or not the previous cycle has
            // finished; the 5 second fetch limit keeps a cycle short against the 60000 ms default.
            SaveTimer.AutoReset = true;
            SaveTimer.Start();
        }

        private static void PositionChanged(object sender, PositionEventArgs e)
        {
            var position = e.Position;

            // A fix is skipped only when it has not moved: 0.000003 degrees is roughly 0.33 m.
            if (LastPosition != null && Math.Abs(position.Latitude - LastPosition.Latitude) < 0.000003
                && Math.Abs(position.Longitude - LastPosition.Longitude) < 0.000003)
            {
                return;
            }
            LastPosition = position;
            // Not awaited, since this event handler is synchronous; SaveLocation catches its own
            // exceptions.
            SaveLocation(new LocationTrack
            {
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                TransDate = position.Timestamp.DateTime,
                Heading = position.Heading,
                Speed = position.Speed,
                Accuracy = position.Accuracy,
                Altitude = position.Altitude,
                AltitudeAccuracy = position.AltitudeAccuracy,
                Serial = Main.GetSerial(),

            });
        }

        public static async Task SaveLocation(LocationTrack locationTrack)
        {
            try
            {

                locationTrack.AltitudeAccuracy = 0;
                locationTrack.Speed = Main.SessionTime;
                // The live update is tried first with the flag set. Only when it reports false is
                // the flag cleared and the track inserted into Main.DB.
                locationTrack.UpdateLiveLocation = true;
                var result = await Main.UpdateLiveLocation(locationTrack);
                if (result) return;
                locationTrack.UpdateLiveLocation = false;
                Main.DB.Insert(locationTrack);
            }
            catch (Exception)
            {

            }
        }
        public static async Task SaveVisitLocation(Shipment shipment)
        {
            try
            {

                // This waits one second for a fix. On a null result, a timeout or any other failure,
                // the last known position is used instead.
                var pos = await TryGetLivePositionAsync(1);
                // With no fix now and none from before, nothing is saved for the visit.
                if (pos == null && LastPosition == null)
                {
                    return;
                }
                if (pos == null && LastPosition != null)
                {
                    pos = LastPosition;
                }
                // After the fallback, pos and LastPosition hold the same fix, so the fields below
                // can read from either.
                if (pos != null)
                {
                    LastPosition = pos;
                }
                await SaveLocation(new LocationTrack
                {
                    Latitude = LastPosition.Latitude,
                    Longitude = LastPosition.Longitude,
                    TransDate = pos.Timestamp.DateTime,
                    Heading = LastPosition.Heading,
                    Speed = LastPosition.Speed,
                    Accuracy = LastPosition.Accuracy,
                    Altitude = LastPosition.Altitude,
                    AltitudeAccuracy = LastPosition.AltitudeAccuracy,
                    AWB = shipment.AWB,
                    Distance = 0,
                    IsVisit = true,
                    ReasonID = shipment.ReasonID,
                    StatusID = shipment.StatusID,
                    Serial = Main.GetSerial(),

                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Attached and detached together with PositionChanged; it takes no action on an error.
        /// </summary>
        private static void PositionError(object sender, PositionErrorEventArgs e)
        {

        }
        public static async Task StopListening()
        {
            // Both modes are stopped, whichever the last StartListening chose, so a setting that
            // changed in between leaves nothing running.
            if (CrossGeolocator.Current.IsListening && isSubscribed)
            {
                // Stops the listener only when this class subscribed, so a listener started
                // elsewhere without these handlers is left running.
                await CrossGeolocator.Current.StopListeningAsync();
                CrossGeolocator.Current.PositionChanged -= PositionChanged;
                CrossGeolocator.Current.PositionError -= PositionError;
                isSubscribed = false;
            }
            StopTimer();

        }

        /// <summary>
        /// Stop, dispose and null, in that order, so a later StartTimer sees null and builds a
        /// fresh timer.
        /// </summary>
        private static void StopTimer()
        {
            if (SaveTimer != null)
            {
                SaveTimer.Stop();
                SaveTimer.Dispose();
                SaveTimer = null;
            }
        }
    }
}
