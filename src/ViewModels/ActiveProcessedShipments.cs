/*
 * Splits Shared.Main.processedShipments into bindable lists by StatusID, 5 for the delivered list
 * and 6 for the not-delivered list, each with a search text and a count. A filter setter stores
 * the text, rebuilds its list and count, then announces the filter. ReCalcProcessedShipments
 * rebuilds both lists and counts every processed shipment. The pending and delivery-group lists
 * change only by assignment through their setters; no recalculation in this class fills them.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class ActiveProcessedShipments : BaseViewModel
    {

       #region Collections

        private string _NotDeliveredFilter;

        private string _DeliveredFilter;

        private List<ShipmentData> _PendingProcessedShipments;

        private List<ShipmentData> _DeliveredProcessedShipments;

        private List<ShipmentData> _NotDeliveredProcessedShipments;

        private List<ShipmentData> _DeliveryGroupProcessedShipments;

        private int _NoOfProcessedShipments;

        private int _NoOfDelivered;

        private int _NoOfNotDelivered;      

        #region Delivered
         /// <summary>
         /// Selects StatusID 5 entries. With a non-empty filter, an entry must also contain the
         /// upper-cased text in AWB, ConsigneeName, either address, any of the three phones or
         /// Mobile, and a null field counts as empty. Example: filter "ab12" matches AWB "XAB123".
         /// </summary>
         public void ReCalcDelivered()
        {
            DeliveredProcessedShipments = Shared.Main.processedShipments.FindAll(delegate (ShipmentData ProcessedShipment)
            {
                // A null or empty filter keeps every StatusID 5 entry; a filter made only of
                // spaces is not empty and must match literally.
                if (string.IsNullOrEmpty(DeliveredFilter))
                    return (ProcessedShipment.StatusID == 5);
                else
                    return (ProcessedShipment.StatusID == 5 && ((
                               (ProcessedShipment.AWB ?? "").ToUpper().Contains(DeliveredFilter.ToUpper()) 
                            || (ProcessedShipment.ConsigneeName ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (ProcessedShipment.Address1 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (ProcessedShipment.Address2 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (ProcessedShipment.Tel1 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (ProcessedShipment.Tel2 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (ProcessedShipment.Tel3 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (ProcessedShipment.Mobile ?? "").ToUpper().Contains(DeliveredFilter.ToUpper()))));
            });
            NoOfDelivered = DeliveredProcessedShipments.Count;
             OnPropertyChanged("CollectdValue");

        }




        public string DeliveredFilter
        {
            get { return _DeliveredFilter; }
            set
            {
                // Stored before the rebuild because the predicate reads DeliveredFilter.
                _DeliveredFilter = value;
                ReCalcDelivered();
                OnPropertyChanged("DeliveredFilter");
            }
        }


        /// <summary>
        /// Each rebuild hands a new FindAll list to this setter, so the change event fires even
        /// when the contents are the same.
        /// </summary>
        public List<ShipmentData> DeliveredProcessedShipments
        {
            get { return _DeliveredProcessedShipments; }
            set
            {
                _DeliveredProcessedShipments = value;
                OnPropertyChanged("DeliveredProcessedShipments");
            }
        }

        /// <summary>
        /// A change is raised only when the count differs; the list setter raises on every rebuild.
        /// </summary>
        public int NoOfDelivered
        {
            get
            {
                return _NoOfDelivered;
            }
            set
            {
                if (_NoOfDelivered != value)
                {
                    _NoOfDelivered = value;
                    OnPropertyChanged("NoOfDelivered");
                }
            }
        }
        #endregion Delivered


        #region Not Delivered

        /// <summary>
        /// Same search fields and null handling as ReCalcDelivered, selecting StatusID 6 under
        /// NotDeliveredFilter.
        /// </summary>
        public void ReCalcNotDelivered()
        {
            NotDeliveredProcessedShipments = Shared.Main.processedShipments.FindAll(delegate (ShipmentData ProcessedShipment)
            {
                if (string.IsNullOrEmpty(NotDeliveredFilter))
                    return (ProcessedShipment.StatusID == 6);
                else
                    return (ProcessedShipment.StatusID == 6 && ((
                           (ProcessedShipment.AWB ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper()) 
                        || (ProcessedShipment.ConsigneeName ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                        || (ProcessedShipment.Address1 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                        || (ProcessedShipment.Address2 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                        || (ProcessedShipment.Tel1 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                        || (ProcessedShipment.Tel2 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                        || (ProcessedShipment.Tel3 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                        || (ProcessedShipment.Mobile ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper()))));
            });
            // Taken from the list just built, so the count always agrees with
            // NotDeliveredProcessedShipments, filter included.
            NoOfNotDelivered = NotDeliveredProcessedShipments.Count;

        }


        public string NotDeliveredFilter
        {
            get { return _NotDeliveredFilter; }
            set
            {
                // Setting null or empty text restores the unfiltered StatusID 6 list.
                _NotDeliveredFilter = value;
                ReCalcNotDelivered();
                OnPropertyChanged("NotDeliveredFilter");
            }
        }


        public List<ShipmentData> NotDeliveredProcessedShipments
        {
            get { return _NotDeliveredProcessedShipments; }
            set
            {
                _NotDeliveredProcessedShipments = value;
                OnPropertyChanged("NotDeliveredProcessedShipments");
            }
        }

        public int NoOfNotDelivered
        {
            get
            {
                return _NoOfNotDelivered;
            }
            set
            {
                if (_NoOfNotDelivered != value)
                {
                    _NoOfNotDelivered = value;
                    OnPropertyChanged("NoOfNotDelivered");
                }
            }
        }
        #endregion Not Delivered


        #endregion Collections

        #region All
        /// <summary>
        /// The delivered list is rebuilt before the not-delivered list; if either throws, for
        /// instance on a null shared list, the rest is skipped and the older values stay bound.
        /// </summary>
        public void ReCalcProcessedShipments()
        {
            try
            {
                ReCalcDelivered();
                ReCalcNotDelivered();
                // Counts every processed shipment whatever its StatusID, so it can exceed the two
                // list counts combined.
                NoOfProcessedShipments = Shared.Main.processedShipments.Count;
            }
            catch (Exception exp)
            {

            }
        }

        public List<ShipmentData> PendingProcessedShipments
        {
            get { return _PendingProcessedShipments; }
            set
            {
                _PendingProcessedShipments = value;
                OnPropertyChanged("PendingProcessedShipments");
            }
        }

        public List<ShipmentData> DeliveryGroupProcessedShipments
        {
            get { return _DeliveryGroupProcessedShipments; }
            set
            {
                _DeliveryGroupProcessedShipments = value;
                OnPropertyChanged("DeliveryGroupProcessedShipments");
            }
        }

        /// <summary>
        /// Total of all processed shipments, set only inside ReCalcProcessedShipments.
        /// </summary>
        public int NoOfProcessedShipments
        {
            get
            {
                return _NoOfProcessedShipments;
            }
            set
            {
                if (_NoOfProcessedShipments != value)
                {
                    _NoOfProcessedShipments = value;
                    OnPropertyChanged("NoOfProcessedShipments");
                }
            }
        }

    
        #endregion All
    }
}
