/*
 * Shows one pickup as the page's binding context, lets the runner tap its phone number to dial it
 * or its address to open a map, and records the outcome of the visit. Saving first checks the
 * chosen status, the actual AWB count and any COD amount. It then writes the status, visit time
 * and GPS position onto the pickup, stores it in the local database, raises its data-changed
 * event, closes the modal page and starts a sync to the server. The status picker is filled from
 * the shared status list before a previously saved status is selected again.
 */
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Plugin.Messaging;
using Runner.Dispatch.Lannevel.Resources;
using Runner.Dispatch.Lannevel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewPickupPage : ContentPage
    {
        private Pickup Pickup;

        public ViewPickupPage(Pickup pickup)
        {
            this.Pickup = pickup;
            // The binding context is set before the components are built, so the XAML bindings
            // resolve against this pickup as soon as they are created.
            this.BindingContext = this.Pickup;

            this.InitializeComponent();

            //  Phone
            this.lblPhone.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { this.MakeCall(this.lblPhone.Text); })
            });
            this.lblAddress.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { Shared.Main.OpenMap(this.lblAddress.Text); })
            });

            // The picker must get its items before the saved status is selected below, so the item
            // being selected comes from its own source list.
            this.FillPickers();

            if (this.Pickup.Updated)
            {
                this.pkrStatus.SelectedItem = Shared.Main.pickupStatuses.Find(pickupStatus => pickupStatus.StatusID == this.Pickup.StatusID);
            }
        }

        /// <summary>
        /// Removes spaces and adds a leading zero. For example, "12 345 678" becomes "12345678" and
        /// then "012345678". Null or blank input dials nothing. When the plugin dialer cannot call,
        /// the shared helper is used instead, and any exception is swallowed.
        /// </summary>
        private void MakeCall(string Tel)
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

                        var phoneCallTask = CrossMessaging.Current.PhoneDialer;
                        if (phoneCallTask.CanMakePhoneCall)
                        {
                            phoneCallTask.MakePhoneCall(Tel);
                        }
                        else
                        {
                            Shared.Main.PlacePhoneCall(Tel);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each status is shown by the property whose name is in Shared.Main.fldName. A failure
        /// leaves the picker empty without any alert.
        /// </summary>
        private void FillPickers()
        {
            //  PickupStatus
            try
            {
                this.pkrStatus.ItemsSource = Shared.Main.pickupStatuses;
                this.pkrStatus.ItemDisplayBinding = new Binding(Shared.Main.fldName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs Valid first, so the cast of the selected status below always has a selected item.
        /// The spinner is hidden after the try block, so this happens both after a save and after
        /// an error alert.
        /// </summary>
        private async void BtnSavePickup_Clicked(object sender, EventArgs e)
        {
            //  Do some simple validation
            if (!await this.Valid())
            {
                return;
            }

            this.spnrSaving.IsVisible = true;
            this.spnrSaving.IsRunning = true;

            try
            {
                Position position = await Shared.Main.GetPosition();

                //  Update the pickup from the Entry
                this.Pickup.Updated = true;
                this.Pickup.StatusID = ((PickupStatus)this.pkrStatus.SelectedItem).StatusID;
                this.Pickup.VisitTime = System.DateTime.Now;
                this.Pickup.Lat = position.Latitude;
                this.Pickup.Lon = position.Longitude;
                // JsonData is the pickup as JSON, taken only after the status, time and position
                // are set, so it holds the values being saved.
                this.Pickup.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(this.Pickup);
                // Notes are cleared only after JsonData is taken, so the JSON still holds the
                // notes the pickup had before the save.
                this.Pickup.UpdateNotes = "";

                Shared.Main.DB.Update(this.Pickup);

                //  Set the event to signal that the data has changed
                // The change is signalled before the page closes, so listeners can refresh while
                // it is still shown.
                this.Pickup.OnDataChanged(this.Pickup, new EventArgs());

                //  Pop the page
                await this.Navigation.PopModalAsync();

                //  Sync the data up to the server
                this.DoSyncData();
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.General_Error, ex.Message, AppResources.General_OK);
            }

            this.spnrSaving.IsVisible = false;
            this.spnrSaving.IsRunning = false;
        }

        /// <summary>
        /// The active pickup and shipment lists are recalculated only when the server update
        /// reports success.
        /// </summary>
        private async Task DoSyncData()
        {
            if (await Shared.Main.UpdateRunnerData())
            {
                Shared.Main.activePickups.ReCalcPickups();
                Shared.Main.activeShipments.ReCalcShipments();
            }
        }

        /// <summary>
        /// Returns false on any exception. It also writes the selected StatusID onto the pickup,
        /// even if a later check fails.
        /// </summary>
        private async Task<bool> Valid()
        {
            try
            {
                //  Fields
                if (this.pkrStatus.SelectedIndex < 0)
                {
                    await DisplayAlert(AppResources.General_Error, AppResources.PickupPage_SelectStatus, AppResources.General_OK);
                    this.pkrStatus.Focus();
                    return false;
                }

                this.Pickup.StatusID = ((PickupStatus)this.pkrStatus.SelectedItem).StatusID;

                // Status 4 skips the AWB count and COD checks.
                if (this.Pickup.StatusID == 4)
                {
                    return true;
                }

                // Text that is only whitespace counts as missing.
                if (string.IsNullOrWhiteSpace(this.txtActualAWBs.Text))
                {
                    await DisplayAlert(AppResources.General_Error, AppResources.PickupPage_EnterActualAWBs, AppResources.General_OK);
                    this.txtActualAWBs.Focus();
                    return false;
                }

                // Input that is not a whole number gets the same alert as a count below one.
                if (!int.TryParse(this.txtActualAWBs.Text, out int actualAWBs) || actualAWBs <= 0)
                {
                    await DisplayAlert(AppResources.General_Error, AppResources.PickupPage_EnterActualAWBs, AppResources.General_OK);
                    this.txtActualAWBs.Focus();
                    return false;
                }

                //  Confirmation
                if (Pickup.COD > 0)
                {
                    string Message = AppResources.PickupPage_ConfirmCOD;
                    // The "{COD}" placeholder in the resource text is replaced by the amount. For
                    // example, a COD of 150 shows "150" in its place.
                    Message = Message.Replace("{COD}", this.Pickup.COD.ToString());

                    bool answer = await DisplayAlert(AppResources.General_Alert, Message, AppResources.General_OK, AppResources.General_Cancel);
                    // Choosing Cancel stops the save and leaves the page open.
                    if (!answer)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
