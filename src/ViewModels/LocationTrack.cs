/*
 * One stored position sample with its motion readings and time, kept alongside an AWB, a visit
 * flag, a status, a reason and a distance.
 */
using System;
using SQLite;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class LocationTrack
    {
        /// <summary>
        /// sqlite-net keys rows on Serial, so two samples with the same Serial cannot both be
        /// inserted. Callers set the value; nothing here generates it.
        /// </summary>
        [PrimaryKey]
        public int Serial { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime TransDate { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
        public double Accuracy { get; set; }
        public double Altitude { get; set; }
        public double AltitudeAccuracy { get; set; }
        public string AWB { get; set; }
        public bool IsVisit { get; set; }
        public int StatusID { get; set; }
        public int ReasonID { get; set; }
        public double Distance { get; set; }

        public bool UpdateLiveLocation { get; set; }
    }
}
