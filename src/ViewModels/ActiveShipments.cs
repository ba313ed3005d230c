/*
 * Derives bindable lists from Shared.Main.shipments: pending (StatusID 4 with the DeliveryGroupAWB
 * flag clear), delivered (StatusID 5), not delivered (StatusID 6) and the delivery group (flag
 * set, any status), each with its own search text and count. A filter setter rebuilds only its own
 * list, while ReCalcShipments rebuilds all four plus the pickup count and the total. Two commands
 * toggle a shipment's group flag, save it through Shared.Main.DB and rebuild everything, which
 * moves a pending shipment into or out of the group. CollectdValue is computed on every read from
 * the shared shipments and runner info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class ActiveShipments : BaseViewModel
    {
        #region Collections
        /// <summary>
        /// Each filter field is read by the predicate of its own ReCalc method; null or empty means
        /// no text filter.
        /// </summary>
        private string _PendingFilter;

        private string _NotDeliveredFilter;

        private string _DeliveryGroupFilter;

        private string _DeliveredFilter;

        /// <summary>
        /// List fields are replaced whole by each rebuild and never edited in place here.
        /// </summary>
        private List<Shipment> _PendingShipments;

        private List<Shipment> _DeliveredShipments;

        private List<Shipment> _NotDeliveredShipments;

        private List<Shipment> _DeliveryGroupShipments;

        private int _NoOfShipments;

        private int _NoOfPending;

        private int _NoOfDelivered;

        private int _NoOfNotDelivered;

        private int _NoOfDeliveryGroup;

        /// <summary>
        /// Backs NoOfPickups, which is counted from Shared.Main.pickups, not from shipments.
        /// </summary>
        private int _NoOfPickups;

        #region Pending
        /// <summary>
        /// A shipment with DeliveryGroupAWB set never appears here whatever its status, so joining
        /// the group takes it out of the pending list.
        /// </summary>
        public void ReCalcPending()
        {
            PendingShipments = Shared.Main.shipments.FindAll(delegate (Shipment shipment)
            {
                // The search looks for the upper-cased filter inside any of eight fields, AWB,
                // ConsigneeName, two addresses, three phones and Mobile, with null read as empty;
                // filter "ab12" matches AWB "XAB123".
                if (string.IsNullOrEmpty(PendingFilter))
                    return (shipment.StatusID == 4 && shipment.DeliveryGroupAWB==false);
                else
                    return (shipment.StatusID == 4  && shipment.DeliveryGroupAWB == false && ((
                               (shipment.AWB ?? "").ToUpper().Contains(PendingFilter.ToUpper())
                            || (shipment.ConsigneeName ?? "").ToUpper().Contains(PendingFilter.ToUpper())
                            || (shipment.Address1 ?? "").ToUpper().Contains(PendingFilter.ToUpper())
                            || (shipment.Address2 ?? "").ToUpper().Contains(PendingFilter.ToUpper())
                            || (shipment.Tel1 ?? "").ToUpper().Contains(PendingFilter.ToUpper())
                            || (shipment.Tel2 ?? "").ToUpper().Contains(PendingFilter.ToUpper())
                            || (shipment.Tel3 ?? "").ToUpper().Contains(PendingFilter.ToUpper())
                            || (shipment.Mobile ?? "").ToUpper().Contains(PendingFilter.ToUpper()))));

            });
            // The count comes from the list just built, so NoOfPending matches the bound list even
            // when a filter is set.
            NoOfPending = PendingShipments.Count;
            
        }


        public string PendingFilter
        {
            get { return _PendingFilter; }
            set
            {
                // The field is set before ReCalcPending so the predicate sees the new text;
                // listeners get the list and count changes before the filter change.
                _PendingFilter = value;
                ReCalcPending();
                OnPropertyChanged("PendingFilter");
            }
        }


        public List<Shipment> PendingShipments
        {
            get { return _PendingShipments; }
            set
            {
                _PendingShipments = value;
                OnPropertyChanged("PendingShipments");
            }
        }
        #endregion Pending

        #region Delivered
        /// <summary>
        /// The group flag is not checked here, unlike in the pending list, so a flagged StatusID 5
        /// shipment is in both this list and the group list.
        /// </summary>
        public void ReCalcDelivered()
        {
            DeliveredShipments = Shared.Main.shipments.FindAll(delegate (Shipment shipment)
            {
                if (string.IsNullOrEmpty(DeliveredFilter))
                    return (shipment.StatusID == 5);
                else
                    return (shipment.StatusID == 5 && ((
                               (shipment.AWB ?? "").ToUpper().Contains(DeliveredFilter.ToUpper()) 
                            || (shipment.ConsigneeName ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (shipment.Address1 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (shipment.Address2 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (shipment.Tel1 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (shipment.Tel2 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (shipment.Tel3 ?? "").ToUpper().Contains(DeliveredFilter.ToUpper())
                            || (shipment.Mobile ?? "").ToUpper().Contains(DeliveredFilter.ToUpper()))));
            });
            NoOfDelivered = DeliveredShipments.Count;
            // CollectdValue sums StatusID 5 shipments, so it is announced whenever this list is
            // rebuilt; a filter change triggers it too, though the sum ignores the filter.
            OnPropertyChanged("CollectdValue");

        }



        public string DeliveredFilter
        {
            get { return _DeliveredFilter; }
            set
            {
                _DeliveredFilter = value;
                ReCalcDelivered();
                OnPropertyChanged("DeliveredFilter");
            }
        }


        public List<Shipment> DeliveredShipments
        {
            get { return _DeliveredShipments; }
            set
            {
                _DeliveredShipments = value;
                OnPropertyChanged("DeliveredShipments");
            }
        }
        #endregion Delivered


        #region Not Delivered

        /// <summary>
        /// Same search as the other lists, for StatusID 6; the group flag is not checked, so
        /// flagged shipments also appear here.
        /// </summary>
        public void ReCalcNotDelivered()
        {
            NotDeliveredShipments = Shared.Main.shipments.FindAll(delegate (Shipment shipment)
            {
                if (string.IsNullOrEmpty(NotDeliveredFilter))
                    return (shipment.StatusID == 6 );
                else
                    return (shipment.StatusID == 6 && ((
                               (shipment.AWB ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper()) 
                            || (shipment.ConsigneeName ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                            || (shipment.Address1 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                            || (shipment.Address2 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                            || (shipment.Tel1 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                            || (shipment.Tel2 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                            || (shipment.Tel3 ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper())
                            || (shipment.Mobile ?? "").ToUpper().Contains(NotDeliveredFilter.ToUpper()))));
            });
            NoOfNotDelivered = NotDeliveredShipments.Count;

        }


        public string NotDeliveredFilter
        {
            get { return _NotDeliveredFilter; }
            set
            {
                _NotDeliveredFilter = value;
                ReCalcNotDelivered();
                OnPropertyChanged("NotDeliveredFilter");
            }
        }


        public List<Shipment> NotDeliveredShipments
        {
            get { return _NotDeliveredShipments; }
            set
            {
                _NotDeliveredShipments = value;
                OnPropertyChanged("NotDeliveredShipments");
            }
        }
        #endregion Not Delivered


        #region Delivery Group

        /// <summary>
        /// Selects on the flag alone, at any StatusID; with a filter, the same eight-field search
        /// applies.
        /// </summary>
        public void ReCalcDeliveryGroup()
        {
            DeliveryGroupShipments = Shared.Main.shipments.FindAll(delegate (Shipment shipment)
            {
                if (string.IsNullOrEmpty(DeliveryGroupFilter))
                    return shipment.DeliveryGroupAWB;
                else
                    return (shipment.DeliveryGroupAWB&& ((
                            (shipment.AWB ?? "").ToUpper().Contains(DeliveryGroupFilter.ToUpper()) 
                            || (shipment.ConsigneeName ?? "").ToUpper().Contains(DeliveryGroupFilter.ToUpper())
                            || (shipment.Address1 ?? "").ToUpper().Contains(DeliveryGroupFilter.ToUpper())
                            || (shipment.Address2 ?? "").ToUpper().Contains(DeliveryGroupFilter.ToUpper())
                            || (shipment.Tel1 ?? "").ToUpper().Contains(DeliveryGroupFilter.ToUpper())
                            || (shipment.Tel2 ?? "").ToUpper().Contains(DeliveryGroupFilter.ToUpper())
                            || (shipment.Tel3 ?? "").ToUpper().Contains(DeliveryGroupFilter.ToUpper())
                            || (shipment.Mobile ?? "").ToUpper().Contains(DeliveryGroupFilter.ToUpper()))));
            });
            NoOfDeliveryGroup = DeliveryGroupShipments.Count;

        }

        public string DeliveryGroupFilter
        {
            get { return _DeliveryGroupFilter; }
            set
            {
                // Rebuilds only the group list; the pending, delivered and not-delivered lists
                // keep their own filters.
                _DeliveryGroupFilter = value;
                ReCalcDeliveryGroup();
                OnPropertyChanged("DeliveryGroupFilter");
            }
        }


        /// <summary>
        /// Rebuilt by ReCalcDeliveryGroup and, through ReCalcShipments, after every toggle command.
        /// </summary>
        public List<Shipment> DeliveryGroupShipments
        {
            get { return _DeliveryGroupShipments; }
            set
            {
                _DeliveryGroupShipments = value;
                OnPropertyChanged("DeliveryGroupShipments");
            }
        }
        #endregion Delivery Group

        #endregion Collections

        #region All
        /// <summary>
        /// Rebuilds every list from Shared.Main.shipments. A throw partway through, such as a null
        /// shared list, leaves later lists unchanged.
        /// </summary>
        public void ReCalcShipments()
        {
            try
            {
                // Each step reads its own filter, so the current search text is kept across a full
                // rebuild.
                ReCalcPending();
                ReCalcDelivered();
                ReCalcNotDelivered();
                ReCalcDeliveryGroup();
                ReCalcPickups();
                // Counts every shipment, including unflagged ones whose StatusID no list selects,
                // so it need not equal the sum of the list counts.
                NoOfShipments = Shared.Main.shipments.Count;
            }
            catch (Exception exp)
            {

            }
        }

        public int NoOfShipments
        {
            get
            {
                return _NoOfShipments;
            }
            set
            {
                if (_NoOfShipments != value)
                {
                    _NoOfShipments = value;
                    OnPropertyChanged("NoOfShipments");
                }
            }
        }

        /// <summary>
        /// Count setters raise a change only when the value differs; list setters raise on every
        /// rebuild.
        /// </summary>
        public int NoOfPending
        {
            get
            {
                return _NoOfPending;
            }
            set
            {
                if (_NoOfPending != value)
                {
                    _NoOfPending = value;
                    OnPropertyChanged("NoOfPending");
                }
            }
        }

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

        public int NoOfDeliveryGroup
        {
            get
            {
                return _NoOfDeliveryGroup;
            }
            set
            {
                if (_NoOfDeliveryGroup != value)
                {
                    _NoOfDeliveryGroup = value;
                    OnPropertyChanged("NoOfDeliveryGroup");
                }
            }
        }

        /// <summary>
        /// Each read of the property builds a new Command. Running it flips the given shipment's
        /// group flag, writes the row with Shared.Main.DB.Update and rebuilds every list. Example:
        /// a StatusID 4 shipment with the flag clear is pending; after one run it is in the group
        /// list and NoOfPending drops by one.
        /// </summary>
        public Command SwitchDeliveryGroupCommand
        {
            get
            {
                return new Command(async (e) =>
                {
                    var TheShipment = e as Shipment;                   

                    TheShipment.DeliveryGroupAWB = !TheShipment.DeliveryGroupAWB;
                    Shared.Main.DB.Update(TheShipment);
                    ReCalcShipments();
                });


            }
        }

        /// <summary>
        /// Same body as SwitchDeliveryGroupCommand; running both once on one shipment returns the
        /// flag to its first value.
        /// </summary>
        public Command SwitchDeliveryGroupCommand2
        {
            get
            {
                return new Command(async (e) =>
                {
                    var TheShipment = e as Shipment;
                    
                    TheShipment.DeliveryGroupAWB = !TheShipment.DeliveryGroupAWB;

                    Shared.Main.DB.Update(TheShipment);
                    ReCalcShipments();
                });


            }
        }

        

        /// <summary>
        /// Computed on each read. Below ApiVersion 5 it is 0. Otherwise it sums CollectedValue over
        /// StatusID 5 and 16 shipments, ignoring filters and the group flag, and adds
        /// runnerInfo.CollectdValue when runnerInfo exists. Example: shipments of 10.5 and 4.5 with
        /// a runner value of 20 give 35. Any exception, such as one from a null currentCompany,
        /// yields 0.
        /// </summary>
        public Double CollectdValue
        {
            get
            {
                try
                {
                    if (Shared.Main.currentCompany.ApiVersion >= 5)
                    {
                        var AllCollected = Shared.Main.shipments.FindAll(delegate (Shipment shipment)
                        {
                            // StatusID 16 counts here even though no list in this class selects it
                            // by status.
                            return shipment.StatusID == 5 || shipment.StatusID == 16;
                        }).Sum(x => x.CollectedValue);

                        if (Shared.Main.runnerInfo!=null)
                        {
                            return Shared.Main.runnerInfo.CollectdValue+ AllCollected;
                        }
                        return AllCollected;
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch(Exception exp)
                {
                    return 0;
                }

            }
        }

        public int NoOfPickups
        {
            get
            {
                return _NoOfPickups;
            }
            set
            {
                if (_NoOfPickups != value)
                {
                    _NoOfPickups = value;
                    OnPropertyChanged("NoOfPickups");
                }
            }
        }

        /// <summary>
        /// Counts pickups of every type from the same shared list that ActivePickups filters; a
        /// throw, such as one from a null list, keeps the previous count.
        /// </summary>
        public void ReCalcPickups()
        {
            try
            {
  
                NoOfPickups = Shared.Main.pickups.Count;
            }
            catch (Exception exp)
            {

            }
        }
        #endregion All
    }
}
