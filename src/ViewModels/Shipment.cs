/*
 * Shipment is the full local record for one shipment, keyed by its AWB string, and ShipmentData is
 * a lighter copy of it. The ShipmentData(Shipment) constructor copies a fixed subset of Shipment's
 * fields across one assignment at a time. Shipment declares two change signals, DataChanged and
 * PropertyChanged, but its auto-properties raise neither, so any listener depends on code that
 * calls OnDataChanged or OnPropertyChanged. Both types mark AWB with sqlite-net's PrimaryKey, so
 * each maps to its own table with one row per AWB.
 */
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings can subscribe. Because every member is an
    /// auto-property, assigning a field updates no bound view until someone raises PropertyChanged
    /// for that name.
    /// </summary>
    public class Shipment: INotifyPropertyChanged
    {
        /// <summary>
        /// A second, plain EventHandler channel, separate from PropertyChanged. It fires only when
        /// OnDataChanged is called, never on assignment.
        /// </summary>
        public event EventHandler DataChanged;
        /// <summary>
        /// With AWB as the sqlite-net key, inserting a second shipment with the same AWB string
        /// into the table fails. Changing a shipment's AWB therefore changes which row it maps to.
        /// </summary>
        [PrimaryKey]
        public string AWB { get; set; }
        public string ConsigneeName { get;set;}
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Region { get; set; }
        public string Mobile { get; set; }
        public string Tel1 { get; set; }
        public string Tel2 { get; set; }
        public string Tel3 { get; set; }
        public string Ref { get; set; }
        public string ContactPerson { get; set; }
        public string CityName { get; set; }
        public string RouteName { get;set; }
        public string SenderName { get; set; }
        public string SpecialInstructions { get; set; }
        public double Weight { get; set; }
        public string Pieces { get; set; }
        public string Contents { get; set; }
        public double COD { get; set; }
        public string ProductName { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public string Data3 { get; set; }
        public string Data4 { get; set; }
        public bool AWBvsAWB { get; set; }
        public string LastUpdateNotes { get; set; }
        public int StatusID { get; set; }
        public int ReasonID { get; set; }
        public int RecipientID { get; set; }
        public string Data5 { get; set; }
        public string Data6 { get; set; }
        public string Data7 { get; set; }
        public string Data8 { get; set; }
        public string Data9 { get; set; }
        public string Data10 { get; set; }
        public bool RequireID { get; set; }
        public string RecipientName { get; set; }
        public string IDNO { get; set; }
        /// <summary>
        /// Two independent flags rather than one state. Nothing here keeps them exclusive, so code
        /// reading them must handle every combination, including both false.
        /// </summary>
        public bool Delivered { get; set; }
        public bool NotDelivered { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public string JsonData { get; set; }

        public DateTime DeliveryDate { get; set; }
        public string UpdateNotes { get; set; }
        public bool IsPassport { get; set; }
        public bool DeliveryGroupAWB { get; set; }
        public double CollectedValue { get; set; }
        /// <summary>
        /// From here through OTP, the members exist only on Shipment. Converting to ShipmentData
        /// drops them, so a RequireOTP of true, a PhotoPath or a refuseCod value is not carried
        /// over.
        /// </summary>
        public bool RequirePOD { get; set; }
        public bool RequireOTP { get; set; }
        public string PhotoPath { get; set; }
        public bool IsUploadedPOD { get; set; }
        public bool IsSuppliedOTP { get; set; }
        public bool IsSuppliedPOD { get; set; }
        public double refuseCod { get; set; }


        /// <summary>
        /// Starts as an empty string rather than null, so string calls on a new Shipment's OTP do
        /// not throw.
        /// </summary>
        public string OTP { get; set; } = "";
        /// <summary>
        /// Seeded with an empty delegate, so the event is never null and raising it with no
        /// subscribers does nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        /// <summary>
        /// Raises PropertyChanged with this shipment as sender and the given name. Callers must
        /// pass the exact property name for a binding to refresh.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Passes the caller's sender and args through unchanged, so handlers see whatever sender
        /// the caller supplies, not necessarily this shipment.
        /// </summary>
        public virtual void OnDataChanged(object sender, EventArgs e)
        {
            DataChanged?.Invoke(sender, e);
        }
    }

    /// <summary>
    /// A snapshot of a Shipment without events or change notification, covering the fields from AWB
    /// through CollectedValue plus UpdateNotes and RecipientName. Adding a field to Shipment means
    /// adding it here and in the copying constructor if the copy should carry it.
    /// </summary>
    public class ShipmentData
    {
        /// <summary>
        /// Lets serializers and sqlite-net create an empty instance before filling its properties;
        /// sqlite-net's table calls need a parameterless constructor.
        /// </summary>
        public ShipmentData()
        {

        }
        /// <summary>
        /// Copies every field that ShipmentData holds.
        /// </summary>
        public ShipmentData(Shipment shipment)
        {
            // A null shipment makes the first read throw, and the catch then returns with every
            // field at its default. If a throw happens part way, fields assigned before it keep
            // their copied values and later ones stay default.
            try
            {
                AWB = shipment.AWB;
                ConsigneeName = shipment.ConsigneeName;
                Address1 = shipment.Address1;
                Address2 = shipment.Address2;
                Region = shipment.Region;
                Mobile = shipment.Mobile;
                Tel1 = shipment.Tel1;
                Tel2 = shipment.Tel2;
                Tel3 = shipment.Tel3;
                Ref = shipment.Ref;
                ContactPerson = shipment.ContactPerson;
                CityName = shipment.CityName;
                RouteName = shipment.RouteName;
                SenderName = shipment.SenderName;
                SpecialInstructions = shipment.SpecialInstructions;
                Weight = shipment.Weight;
                Pieces = shipment.Pieces;
                Contents = shipment.Contents;
                COD = shipment.COD;
                ProductName = shipment.ProductName;
                Data1 = shipment.Data1;
                Data2 = shipment.Data2;
                Data3 = shipment.Data3;
                Data4 = shipment.Data4;
                AWBvsAWB = shipment.AWBvsAWB;
                LastUpdateNotes = shipment.LastUpdateNotes;
                StatusID = shipment.StatusID;
                ReasonID = shipment.ReasonID;
                RecipientID = shipment.RecipientID;
                Data5 = shipment.Data5;
                Data6 = shipment.Data6;
                Data7 = shipment.Data7;
                Data8 = shipment.Data8;
                Data9 = shipment.Data9;
                Data10 = shipment.Data10;
                RequireID = shipment.RequireID;
                IDNO = shipment.IDNO;
                Delivered = shipment.Delivered;
                NotDelivered = shipment.NotDelivered;
                Lat = shipment.Lat;
                Lon = shipment.Lon;
                JsonData = shipment.JsonData;
                DeliveryDate = shipment.DeliveryDate;
                IsPassport = shipment.IsPassport;
                DeliveryGroupAWB = shipment.DeliveryGroupAWB;
                CollectedValue = shipment.CollectedValue;

                // UpdateNotes and RecipientName are copied last, out of Shipment's declaration
                // order. Order matters only for which values survive a throw.
                UpdateNotes = shipment.UpdateNotes;
                RecipientName = shipment.RecipientName;
            }
            catch (Exception)
            {

                // The exception does not reach the caller. Construction still completes, and the
                // caller gets an object that looks like a normal copy.
                return;
            }
        }
        /// <summary>
        /// Same key as Shipment, so a ShipmentData row and its source Shipment share the AWB
        /// string. Duplicate AWBs are rejected on insert into this table too.
        /// </summary>
        [PrimaryKey]
        public string AWB { get; set; }
        public string ConsigneeName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Region { get; set; }
        public string Mobile { get; set; }
        public string Tel1 { get; set; }
        public string Tel2 { get; set; }
        public string Tel3 { get; set; }
        public string Ref { get; set; }
        public string ContactPerson { get; set; }
        public string CityName { get; set; }
        public string RouteName { get; set; }
        public string SenderName { get; set; }
        public string SpecialInstructions { get; set; }
        public double Weight { get; set; }
        public string Pieces { get; set; }
        public string Contents { get; set; }
        public double COD { get; set; }
        public string ProductName { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public string Data3 { get; set; }
        public string Data4 { get; set; }
        public bool AWBvsAWB { get; set; }
        public string LastUpdateNotes { get; set; }
        public int StatusID { get; set; }
        public int ReasonID { get; set; }
        public int RecipientID { get; set; }
        public string Data5 { get; set; }
        public string Data6 { get; set; }
        public string Data7 { get; set; }
        public string Data8 { get; set; }
        public string Data9 { get; set; }
        public string Data10 { get; set; }
        public bool RequireID { get; set; }
        public string RecipientName { get; set; }
        public string IDNO { get; set; }
        public bool Delivered { get; set; }
        public bool NotDelivered { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public string JsonData { get; set; }

        public DateTime DeliveryDate { get; set; }
        public string UpdateNotes { get; set; }
        public bool IsPassport { get; set; }
        public bool DeliveryGroupAWB { get; set; }
        public double CollectedValue { get; set; }

    }
}
