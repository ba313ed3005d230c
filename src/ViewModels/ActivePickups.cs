/*
 * Filters the shared list Shared.Main.pickups into two bindable lists, one for PickupTypeID 2 and
 * one for PickupTypeID 1, each with its own search text and count. Setting a filter rebuilds its
 * list at once, and ReCalcPickups rebuilds both and also counts every pickup. Each rebuild assigns
 * a fresh list from FindAll, so bindings see a new reference and refresh.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class ActivePickups : BaseViewModel
    {
         #region Collections

        private List<Pickup> _CToCPickups;
        private string _CToCFilter;
        private int _NoOfCToC;

        private List<Pickup> _NormalPickups;
        private string _NormalFilter;
        private int _NoOfNormal;

        /// <summary>
        /// Total across all pickup types, set only by ReCalcPickups.
        /// </summary>
        private int _NoOfPickups;

        #region C2C

        public List<Pickup> CToCPickups
        {
            get { return _CToCPickups; }
            set
            {
                _CToCPickups = value;
                OnPropertyChanged("CToCPickups");
            }
        }

        /// <summary>
        /// The field is stored before ReCalcCToC runs because the predicate reads CToCFilter; the
        /// filter's own change event comes after the list and count events.
        /// </summary>
        public string CToCFilter
        {
            get { return _CToCFilter; }
            set
            {
                _CToCFilter = value;
                ReCalcCToC();
                OnPropertyChanged("CToCFilter");
            }
        }

        /// <summary>
        /// Search is case-insensitive and matches a substring in any one of five text fields; a
        /// null field matches as empty text.
        /// </summary>
        public void ReCalcCToC()
        {
            // Example: filter "pha" matches AccountName "Alpha Traders" because both are
            // upper-cased first; a filter of a single space is not empty, so a pickup needs a
            // space in one field to match.
            CToCPickups = Shared.Main.pickups.FindAll(delegate (Pickup pickup)
            {
                if (string.IsNullOrEmpty(CToCFilter))
                    return (pickup.PickupTypeID == 2);
                else
                    return (pickup.PickupTypeID == 2 && (((pickup.AccountName ?? "").ToUpper().Contains(CToCFilter.ToUpper())
                        || (pickup.Address ?? "").ToUpper().Contains(CToCFilter.ToUpper())
                        || (pickup.Contact ?? "").ToUpper().Contains(CToCFilter.ToUpper())
                        || (pickup.Phone ?? "").ToUpper().Contains(CToCFilter.ToUpper())
                        || (pickup.Notes ?? "").ToUpper().Contains(CToCFilter.ToUpper()))));
            });
            NoOfCToC = CToCPickups.Count;
        }

        /// <summary>
        /// Raises a change only when the value differs, so a rebuild to the same count stays
        /// silent, unlike the list setter, which always raises.
        /// </summary>
        public int NoOfCToC
        {
            get
            {
                return _NoOfCToC;
            }
            set
            {
                if (_NoOfCToC != value)
                {
                    _NoOfCToC = value;
                    OnPropertyChanged("NoOfCToC");
                }
            }
        }

        #endregion C2C

        #region normal

        public List<Pickup> NormalPickups
        {
            get { return _NormalPickups; }
            set
            {
                _NormalPickups = value;
                OnPropertyChanged("NormalPickups");
            }
        }

        public string NormalFilter
        {
            get { return _NormalFilter; }
            set
            {
                _NormalFilter = value;
                ReCalcNormal();
                OnPropertyChanged("NormalFilter");
            }
        }

        /// <summary>
        /// Same matching as ReCalcCToC, but for PickupTypeID 1 under NormalFilter; a null or empty
        /// filter returns every type 1 pickup.
        /// </summary>
        public void ReCalcNormal()
        {
            NormalPickups = Shared.Main.pickups.FindAll(delegate (Pickup pickup)
            {
                if (string.IsNullOrEmpty(NormalFilter))
                    return (pickup.PickupTypeID == 1);
                else
                    return (pickup.PickupTypeID == 1 && (((pickup.AccountName ?? "").ToUpper().Contains(NormalFilter.ToUpper())
                        || (pickup.Address ?? "").ToUpper().Contains(NormalFilter.ToUpper())
                        || (pickup.Contact ?? "").ToUpper().Contains(NormalFilter.ToUpper())
                        || (pickup.Phone ?? "").ToUpper().Contains(NormalFilter.ToUpper())
                        || (pickup.Notes ?? "").ToUpper().Contains(NormalFilter.ToUpper()))));
            });
            NoOfNormal = NormalPickups.Count;

        }

        public int NoOfNormal
        {
            get
            {
                return _NoOfNormal;
            }
            set
            {
                if (_NoOfNormal != value)
                {
                    _NoOfNormal = value;
                    OnPropertyChanged("NoOfNormal");
                }
            }
        }
        #endregion normal

        #region All

        /// <summary>
        /// NoOfPickups counts pickups of every type, so it can exceed NoOfCToC plus NoOfNormal. An
        /// exception, such as one from a null shared list, skips the remaining steps and keeps the
        /// earlier values.
        /// </summary>
        public void ReCalcPickups()
        {
            try
            {
                ReCalcCToC();
                ReCalcNormal();
                NoOfPickups = Shared.Main.pickups.Count;
            }
            catch (Exception exp)
            {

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
        #endregion All

        #endregion Collections
    }
}
