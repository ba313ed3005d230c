/*
 * Records whether one shipment was delivered, then saves and syncs the result. The constructor
 * binds the page to the shipment, wires tap gestures, fills the pickers from Main's shared lists
 * and restores any saved outcome. The appearing handler sets the flow direction and the
 * collected-value area. On save, Valid gates the call and the position is read once.
 * UpdateShipmentData then writes the outcome into this shipment or into every shipment of the
 * delivery group, both in the DB and in Main.processedShipments. A sync follows, and the modal
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Geolocator.Abstractions;


using Runner.Dispatch.Lannevel.ViewModels;
using Runner.Dispatch.Lannevel.Shared;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewShipmentPage : TabbedPage
    {
        /// <summary>
        /// The shipment shown and edited; it is also the binding context. Its RequireID,
        /// DeliveryGroupAWB, AWB and COD drive validation, saving, the call page and the collected
        /// value.
        /// </summary>
        protected Shipment Shipment;

        public ViewShipmentPage(Shipment shipment)
        {
            Shipment = shipment;
            BindingContext = Shipment;
            // The handler reads Main state on every appearance, not only once at construction.
            this.Appearing += EventPage_OnAppearing;

            #region Init UI

            // Must run before any control field below is touched, since it creates them.
            InitializeComponent();

            #region  Event Handlers

            // Pressing return in the recipient name moves focus to the ID number entry.
            txtRecipient.Completed += (sender, e) => { txtIDNO.Focus(); };

            lblAddress1.GestureRecognizers.Add(new TapGestureRecognizer()

            {
                Command = new Command(() =>
                {
                    // The tap opens the map with whatever address text the label shows at that
                    // moment.
                    Main.OpenMap(lblAddress1.Text);
                })
            });

            lblMobile.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Each phone label tap passes the label's current text to CallOrSMSAsync,
                    // which normalizes it before opening the call page.
                    CallOrSMSAsync(lblMobile.Text);
                })
            });

            lblTel1.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    CallOrSMSAsync(lblTel1.Text);
                })
            });

            lblTel2.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    CallOrSMSAsync(lblTel2.Text);
                })
            });
            #endregion

            // The pickers get their items before the saved recipient and reason are looked up
            // below, so SelectedItem can match an entry in those lists.
            FillPickers();
            #region Fill Data

            // Saved outcomes are restored into the outcome switch and the input fields.
            if (Shipment.Delivered)
            {
                swchDelivered.IsToggled = true;
                // Find returns null when no recipient has the saved ID, leaving the picker with no
                // selection; Valid then rejects a save while Delivered stays on.
                pkrRecipient.SelectedItem = Main.recipients.Find(
                    delegate (Recipient recipient)
                    {
                        return recipient.RecipientID == Shipment.RecipientID;
                    });
                txtRecipient.Text = Shipment.RecipientName;
                // The ID fields are filled only when the shipment requires an ID; otherwise they
                // are cleared and passport mode is turned off.
                if (Shipment.RequireID)
                {
                    txtIDNO.Text = Shipment.IDNO;
                    swchIsPassport.IsToggled = Shipment.IsPassport;
                }
                else
                {
                    txtIDNO.Text = "";
                    swchIsPassport.IsToggled = false;
                }
            }

            if (Shipment.NotDelivered)
            {
                swchNotDelivered.IsToggled = true;
                // A reason missing from Main.reasons leaves the picker unselected, which Valid
                // rejects if the switch stays on.
                pkrReasons.SelectedItem = Main.reasons.Find(
                    delegate (Reason reason)
                    {
                        return reason.ReasonID == Shipment.ReasonID;
                    });
            }

            // Shown only when an ID is required, matching ValidIDNo, which accepts anything
            // otherwise.
            stckIDNO.IsVisible = Shipment.RequireID;

            // A label is hidden only when its number is exactly the empty string; tapping a shown
            // label with blank text does nothing in CallOrSMSAsync.
            lblMobile.IsVisible = Shipment.Mobile != "";
            lblTel1.IsVisible = Shipment.Tel1 != "";
            lblTel2.IsVisible = Shipment.Tel2 != "";
            #endregion
            txtUpdateNotes.Text = Shipment.UpdateNotes;
            #endregion
        }

        /// <summary>
        /// Runs on each appearance, so the flow direction and the collected-value section follow
        /// the current Main settings; any exception is swallowed and the previous state remains.
        /// </summary>
        private void EventPage_OnAppearing(object sender, EventArgs e)
        {
            try
            {
                this.FlowDirection = Main.GetFlowDirection();
                int ApiVersion = Main.currentCompany.ApiVersion;
                bool AllowSplit = Main.PartialDeliveryForAll();
                // Example: ApiVersion 6 with AWBvsAWB false and partial delivery off hides the
                // section. ApiVersion 5 hides it whatever the flags.
                stckCollectedValue.IsVisible = ApiVersion >= 6 && (Shipment.AWBvsAWB || AllowSplit);
            }
            catch (Exception ex)
            { }
        }

        #region Functions
        /// <summary>
        /// Binds both pickers to Main's shared lists and shows each item by the property named in
        /// Main.fldName. Any exception is swallowed.
        /// </summary>
        private void FillPickers()
        {
            try
            {
                pkrReasons.ItemsSource = Main.reasons;
                pkrReasons.ItemDisplayBinding = new Binding(Main.fldName);

                pkrRecipient.ItemsSource = Main.recipients;
                pkrRecipient.ItemDisplayBinding = new Binding(Main.fldName);
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// The buttons only flip the switches, so the switch Toggled handlers own the panel
        /// visibility.
        /// </summary>
        private void btnDelivered_Clicked(object sender, EventArgs e)
        {
            swchDelivered.IsToggled = !swchDelivered.IsToggled;
        }

        private void btnNotDelivered_Clicked(object sender, EventArgs e)
        {
            swchNotDelivered.IsToggled = !swchNotDelivered.IsToggled;
        }

        /// <summary>
        /// Turning Delivered on sets NotDelivered off, which raises that switch's Toggled event.
        /// Turning it off leaves NotDelivered untouched, so both can be off, and that saves as
        /// neither outcome.
        /// </summary>
        private void swchDelivered_Toggled(object sender, ToggledEventArgs e)
        {
            if (swchDelivered.IsToggled)
            {
                swchNotDelivered.IsToggled = false;
            }
            stckDelivered.IsVisible = swchDelivered.IsToggled;
        }

        /// <summary>
        /// Passport mode shows the passport label and the default keyboard; otherwise a numeric
        /// keyboard suits the all-digit pattern that ValidIDNo checks.
        /// </summary>
        private void swchIsPassport_Toggled(object sender, ToggledEventArgs e)
        {
            lblIDNO.IsVisible = !swchIsPassport.IsToggled;
            lblPassport.IsVisible = swchIsPassport.IsToggled;
            if (swchIsPassport.IsToggled)
            {
                txtIDNO.Keyboard = Keyboard.Default;
            }
            else
            {
                txtIDNO.Keyboard = Keyboard.Numeric;
            }
        }

        /// <summary>
        /// Unlike swchDelivered_Toggled, this refreshes both panels, since it may have just turned
        /// Delivered off.
        /// </summary>
        private void swchNotDelivered_Toggled(object sender, ToggledEventArgs e)
        {
            if (swchNotDelivered.IsToggled)
            {
                swchDelivered.IsToggled = false;
            }
            stckDelivered.IsVisible = swchDelivered.IsToggled;
            stckNotDelivered.IsVisible = swchNotDelivered.IsToggled;
        }

        /// <summary>
        /// Index 0 is the first entry of Main.recipients; choosing it fills the name with the
        /// consignee and jumps to the ID entry. Any other index, including -1 after clearing, moves
        /// focus to the name so it can be typed.
        /// </summary>
        private void pkrRecipient_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (pkrRecipient.SelectedIndex == 0)
            {
                txtRecipient.Text = Shipment.ConsigneeName;
                txtIDNO.Focus();
            }
            else
            {
                txtRecipient.Focus();
            }
        }

        /// <summary>
        /// Recalculates the active pickup and shipment lists only when Main.UpdateRunnerData
        /// reports success.
        /// </summary>
        private async Task DoSyncData()
        {
            if(await Main.UpdateRunnerData())
            {
                Main.activePickups.ReCalcPickups();
                Main.activeShipments.ReCalcShipments();
            }
        }

        /// <summary>
        /// Copies the switch and input state onto shpmnt and stores it. Delivered sets StatusID 5
        /// with recipient, ID and position. NotDelivered sets 6 with the reason and notes. Neither
        /// sets 4, clears the fields and zeroes the position. DeliveryGroupAWB is cleared in every
        /// case. Exceptions are swallowed, so a failure inside a branch skips the DB calls for this
        /// shipment.
        /// </summary>
        private void UpdateShipmentData(Runner.Dispatch.Lannevel.ViewModels.Shipment shpmnt, Position psn)
        {
            try
            {
                shpmnt.Delivered = swchDelivered.IsToggled;
                shpmnt.NotDelivered = swchNotDelivered.IsToggled;
                shpmnt.DeliveryGroupAWB = false;

                if (shpmnt.Delivered)
                {
                    shpmnt.StatusID = 5;
                    shpmnt.RecipientID = ((Recipient)pkrRecipient.SelectedItem).RecipientID;
                    shpmnt.RecipientName = txtRecipient.Text;
                    shpmnt.ReasonID = 0;
                    shpmnt.DeliveryDate = DateTime.Now;
                    shpmnt.Lat = psn.Latitude;
                    shpmnt.Lon = psn.Longitude;
                    shpmnt.UpdateNotes = "";
                    shpmnt.IDNO = txtIDNO.Text;
                    shpmnt.IsPassport = swchIsPassport.IsToggled;
                    // JsonData is taken after every field above is set, so it holds the new status,
                    // recipient, ID and position.
                    shpmnt.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(shpmnt);
                }

                if (shpmnt.NotDelivered)
                {
                    shpmnt.StatusID = 6;
                    shpmnt.RecipientID = 0;
                    shpmnt.RecipientName = "";
                    // Valid requires a reason while NotDelivered is on, so a selection is present
                    // when saving follows validation.
                    shpmnt.ReasonID = ((Reason)pkrReasons.SelectedItem).ReasonID;
                    shpmnt.DeliveryDate = DateTime.Now;
                    shpmnt.Lat = psn.Latitude;
                    shpmnt.Lon = psn.Longitude;
                    shpmnt.UpdateNotes = txtUpdateNotes.Text;
                    shpmnt.IDNO = "";
                    shpmnt.IsPassport = false;
                    shpmnt.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(shpmnt);
                }

                if (!shpmnt.Delivered && !shpmnt.NotDelivered)
                {
                    shpmnt.StatusID = 4;
                    shpmnt.RecipientID = 0;
                    shpmnt.RecipientName = "";
                    shpmnt.ReasonID = 0;
                    shpmnt.DeliveryDate = DateTime.Now;
                    shpmnt.Lat = 0;
                    shpmnt.Lon = 0;
                    shpmnt.JsonData = "";
                    shpmnt.UpdateNotes = "";
                    shpmnt.IDNO = "";
                }

                // The row is updated before the processed copy is built, so ShipmentData is made
                // from the final field values.
                Main.DB.Update(shpmnt);
                
                Runner.Dispatch.Lannevel.ViewModels.ShipmentData shpmntDt =
                    new Runner.Dispatch.Lannevel.ViewModels.ShipmentData(shpmnt);
                List<Runner.Dispatch.Lannevel.ViewModels.ShipmentData> processedShipments = Main.processedShipments;
                // The earlier entry of the same AWB is dropped before the add, so the list keeps one
                // entry per shipment. The DB delete-then-insert below plays the same role for the
                // stored copy.
                processedShipments.RemoveAll(p => p.AWB == shpmntDt.AWB);
                processedShipments.Add(shpmntDt);
                Main.DB.Delete(shpmntDt);
                Main.DB.Insert(shpmntDt);
            }
            catch (Exception ex)
            {}
        }

        /// <summary>
        /// Order: validate, confirm for a delivery group, show the spinner, read one position
        /// shared by all updated shipments, write the outcome, notify, save the visit location,
        /// start a sync and close the modal. The finally hides the spinner whether the save
        /// succeeds or fails.
        /// </summary>
        private async void BtnSaveShipment_Clicked(object sender, EventArgs e)
        {
            if (!Valid()) return;

            if (Shipment.DeliveryGroupAWB)
            {
                // The group count fills the alert text; with a null group list the ?. gives null,
                // and the count is left blank. Cancel returns with nothing saved.
                if (!await DisplayAlert(Runner.Dispatch.Lannevel.Resources.AppResources.General_Alert, string.Format(Runner.Dispatch.Lannevel.Resources.AppResources.ShipmentPage_DeliveryGroupAlert,
                Main.activeShipments.DeliveryGroupShipments?.Count.ToString()),
                Runner.Dispatch.Lannevel.Resources.AppResources.General_OK, Runner.Dispatch.Lannevel.Resources.AppResources.General_Cancel))
                {
                    return;
                }
            }

            spnrSaving.IsVisible = true;
            spnrSaving.IsRunning = true;

            try
            {
                Position psn = await Main.GetPosition();

                // The group path needs both the flag and a non-null list. Each member gets the
                // same switch state and position. Without the list, only this shipment is updated
                // even when the flag is set.
                if (Shipment.DeliveryGroupAWB && Main.activeShipments.DeliveryGroupShipments != null)
                {
                    for (int i = 0; i < Main.activeShipments.DeliveryGroupShipments.Count; i++)
                    {
                        UpdateShipmentData(Main.activeShipments.DeliveryGroupShipments[i], psn);
                    }
                }
                else
                {
                    UpdateShipmentData(Shipment, psn);
                }

                // Raised once for the shown shipment, even when a whole group was updated.
                Shipment.OnDataChanged(Shipment, new EventArgs());

                TrackLocation.SaveVisitLocation(Shipment);

                #region  Sync Updates

                // Not awaited, so the page pops while the sync is still running.
                DoSyncData();
                #endregion

                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                spnrSaving.IsVisible = false;
                spnrSaving.IsRunning = false;
            }
        }

        /// <summary>
        /// Checks stop at the first failure: GPS first, then for Delivered the recipient choice,
        /// name and ID, then for NotDelivered the reason. Each failure shows its alert and returns
        /// false. With neither switch on, only the GPS check applies.
        /// </summary>
        protected virtual bool Valid()
        {
            try
            {
                if (!Main.IsValidGPS(true))
                {
                    return false;
                }

                if (swchDelivered.IsToggled)
                {
                    if (pkrRecipient.SelectedIndex < 0)
                    {
                        this.DisplayAlert(Runner.Dispatch.Lannevel.Resources.AppResources.General_Error,
                        Runner.Dispatch.Lannevel.Resources.AppResources.ShipmentPage_SelectReciepnt,
                        Runner.Dispatch.Lannevel.Resources.AppResources.General_OK);
                        return false;
                    }

                    if (txtRecipient.Text == null || txtRecipient.Text.Trim() == "")
                    {
                        this.DisplayAlert(Runner.Dispatch.Lannevel.Resources.AppResources.General_Error,
                        Runner.Dispatch.Lannevel.Resources.AppResources.ShipmentPage_EnterReciepntName,
                        Runner.Dispatch.Lannevel.Resources.AppResources.General_OK);
                        return false;
                    }

                    if (!ValidIDNo())
                    {
                        this.DisplayAlert(Runner.Dispatch.Lannevel.Resources.AppResources.General_Error,
                        Runner.Dispatch.Lannevel.Resources.AppResources.ShipmentPage_NotValidIDNO,
                        Runner.Dispatch.Lannevel.Resources.AppResources.General_OK);
                        return false;
                    }

                }

                if (swchNotDelivered.IsToggled && pkrReasons.SelectedIndex < 0)
                {
                    this.DisplayAlert(Runner.Dispatch.Lannevel.Resources.AppResources.General_Error,
                    Runner.Dispatch.Lannevel.Resources.AppResources.ShipmentPage_SelectReason,
                    Runner.Dispatch.Lannevel.Resources.AppResources.General_OK);
                    return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// True when no ID is required, or when a passport number is non-blank; a national ID must
        /// also match the pattern. Example: a blank entry fails even in passport mode.
        /// </summary>
        private bool ValidIDNo()
        {
            try
            {
                if (!Shipment.RequireID)
                {
                    return true;
                }

                if (txtIDNO.Text == null || txtIDNO.Text.Trim() == "")
                {
                    return false;
                }

                if (!swchIsPassport.IsToggled)
                {
                    // Only non-passport IDs are pattern-checked: the input must be exactly 14 digits
                    // made of a leading 2 or 3, two digits, a month 01-12, a day 01-31, a
                    // two-digit code from the listed set, then five digits.
                    string pattern = @"^[23]([0-9][0-9])(0[1-9]|1[0-2])(0[1-9]|[12]\d|3[01])(01|02|03|04|11|12|13|14|15|16|17|18|19|21|22|23|24|25|26|27|28|29|31|32|33|34|35|88)\d\d\d\d\d$";
                    return Regex.IsMatch(txtIDNO.Text, pattern);
                }

                return true;
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Strips spaces, ensures a leading 0 and opens CallOrSMSPage modally with the number and
        /// this shipment's AWB. Example: "12 345 678" becomes "012345678", while "0123" stays as
        /// is. Null or blank text does nothing.
        /// </summary>
        private async void CallOrSMSAsync(String Tel)
        {
            try
            {
                if (Tel != null)
                {
                    Tel = Tel.Replace(" ", "");
                    Tel = Tel.Trim();
                    if (Tel != "")
                    {
                        if (!Tel.StartsWith("0"))
                        {
                            Tel = "0" + Tel;
                        }
                        CallOrSMSPage csp = new CallOrSMSPage();
                        csp.PhoneNumber = Tel;
                        csp.AWB = Shipment.AWB;
                        await this.Navigation.PushModalAsync(csp);
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Each click first resets the entry to the shipment's COD, then toggles it. The button
        /// text switches between the complete-delivery and partial-delivery resources to match.
        /// </summary>
        private void btnAWBvsAWB_Clicked(object sender, EventArgs e)
        {
            try
            {
                txtCollectdValue.Text = Shipment.COD.ToString();
                txtCollectdValue.IsVisible = !txtCollectdValue.IsVisible;
                if (txtCollectdValue.IsVisible)
                {
                    txtCollectdValue.Focus();
                    btnAWBvsAWB.Text = Runner.Dispatch.Lannevel.Resources.AppResources.General_CompleteDelivery;
                }
                else
                {
                    btnAWBvsAWB.Text = Runner.Dispatch.Lannevel.Resources.AppResources.General_PartialDelivery;
                }
            }
            catch (Exception ex)
            { }
        }
        #endregion

    }
}
