/*
 * Pickup is a local table row for one pickup, keyed by PickupID, with plain auto-properties for
 * its details, coordinates, JsonData and visit fields. It offers two notification paths.
 * DataChanged is raised through OnDataChanged, and PropertyChanged only through OnPropertyChanged.
 * No setter here raises either event, so listeners depend on code that calls those methods.
 */
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class Pickup: INotifyPropertyChanged
    {
        public event EventHandler DataChanged;
        /// <summary>
        /// The attribute applies to PickupID despite the blank line, so sqlite-net uses PickupID as
        /// the key and rejects a second insert with the same ID.
        /// </summary>
        [PrimaryKey]

        public int PickupID { get; set; }
        public int AccountID { get; set; }
        public int SubAccountID { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Contact { get; set; }
        public int NoOfAWBs { get; set; }
        public DateTime TimeFrom { get; set; }
        public DateTime TimeTo { get; set; }
        public int StatusID { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreateTime { get; set; }
        public int AssignedBy { get; set; }
        public int AssignedTo { get; set; }
        public int ActualAWBs { get; set; }
        public int ReceivedBy { get; set; }
        public int ProductID { get; set; }
        public int CityID { get; set; }
        public bool AWBCreated { get; set; }
        public int TransactionHdrID { get; set; }
        public string AWB { get; set; }
        public int PickupTypeID { get; set; }
        public string Notes { get; set; }
        public double COD { get; set; }
        public string AccountName { get; set; }
        public string PickupTypeName { get; set; }

        public bool Updated
        {
            get; set;
        }


        /// <summary>
        /// Forwards the caller's sender and args unchanged rather than substituting this pickup.
        /// </summary>
        public virtual void OnDataChanged(object sender, EventArgs e)
        {
            DataChanged?.Invoke(sender, e);
        }

        public double Lat { get; set; }
        public double Lon { get; set; }


        public string JsonData { get; set; }
        public DateTime VisitTime { get; set; }
        public string UpdateNotes { get; set; }

        /// <summary>
        /// Seeded with an empty delegate, so the event is never null.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
