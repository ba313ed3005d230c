/*
 * Groups per-record Updated flags in four lists, plus one RunnerInfo. Each entry pairs a key with
 * a bool: ShipmentUpdt uses the shipment's AWB string, PickupUpdt uses PickupID, and CommLogUpdt
 * and LocationTrackUpdt use an int Serial. These are the same keys that Shipment, Pickup and
 * LocationTrack use.
 */
using System.Collections.Generic;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class DataUpdated
    {
        public List<ShipmentUpdt> ShipmentUpdts { get; set; }
        public List<PickupUpdt> PickupUpdts { get; set; }
        public List<CommLogUpdt> CommLogUpdts { get; set; }
        public List<LocationTrackUpdt> LocationTrackUpdts { get; set; }
        public RunnerInfo RunnerInfo { get; set; }
    }
    public class ShipmentUpdt
    {
        public string AWB { get; set; }
        public bool Updated { get; set; }
    }
    public class PickupUpdt
    {
        public int PickupID { get; set; }
        public bool Updated { get; set; }
    }

    public class CommLogUpdt
    {
        public int Serial { get; set; }
        public bool Updated { get; set; }
    }

    public class LocationTrackUpdt
    {
        public int Serial { get; set; }
        public bool Updated { get; set; }
    }
}
