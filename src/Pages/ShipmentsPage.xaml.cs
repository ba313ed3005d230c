/*
 * Drives a tabbed page that shows four shipment lists (pending, delivered, not delivered and
 * delivery group), all bound to the shared Main.activeShipments object. Each list has the same
 * three handlers: a row tap opens the shipment in a modal detail page, pull-to-refresh
 * recalculates the shared lists, and a barcode button scans a code into that list's search bar.
 * Shipments opened from any list report edits through DataChanged into OnDataChanged, which
 * recalculates every list at once. Pressing back clears the four filter properties on the shared
 * object.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Runner.Dispatch.Lannevel.ViewModels;
using Runner.Dispatch.Lannevel.Shared;
using ZXing.Mobile;
using ZXing;
using Plugin.Messaging;
using Runner.Dispatch.Lannevel.Resources;
using Runner.Dispatch.Lannevel.Helpers;
using Xamarin.Forms.Internals;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShipmentsPage : TabbedPage
    {
        public ShipmentsPage()
        {
            // InitializeComponent must run first, because the appearing handler and the other
            // handlers use the named controls it creates.
            InitializeComponent();
            Appearing += EventPage_OnAppearing;
            // Every list binds to the same shared object, so a recalculation triggered from any
            // tab updates all four.
            BindingContext = Main.activeShipments;
            // The lists are recalculated once when the page is built; after that, only a data
            // change or a pull-to-refresh recalculates them.
            Main.activeShipments.ReCalcShipments();
        }

        private void EventPage_OnAppearing(object sender, EventArgs e)
        {
            try
            {
                // The title is read again each time the page appears. If Main.GetTitle throws, the
                // label keeps its previous text.
                lblTitle.Text = Main.GetTitle();
            }
            catch (Exception)
            {
            }
           
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            // The spinner is shown and hidden around a call that runs synchronously on the
            // caller's thread.
            spnrPending.IsVisible = true;
            spnrPending.IsRunning = true;
            Main.activeShipments.ReCalcShipments();
            spnrPending.IsVisible = false;
            spnrPending.IsRunning = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // The base handler runs first. Returning true reports the back press to the platform
            // as handled.
            base.OnBackButtonPressed();
            // All four filters are reset.
            Main.activeShipments.PendingFilter = "";
            Main.activeShipments.DeliveredFilter = "";
            Main.activeShipments.NotDeliveredFilter = "";
            Main.activeShipments.DeliveryGroupFilter = "";
            return true;
        }

        #region Pending

        private async void LstPending_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null a few lines below fires this event again with a null
            // item; this check ends that second call.
            if (e.SelectedItem == null)
                return;
            spnrPending.IsVisible = true;
            spnrPending.IsRunning = true;
            // The cast assumes every row in the list is a Shipment.
            Shipment selectedShipment = (Shipment)e.SelectedItem;
            // Clearing the selection lets the same row be tapped again to reopen it.
            LstPending.SelectedItem = null;
            // The handler is taken off before it is added, so a shipment opened several times
            // recalculates the lists once when its data changes.
            selectedShipment.DataChanged -= OnDataChanged;
            selectedShipment.DataChanged += OnDataChanged;

            // Companies on API version 7 get ViewShipmentPage7, and every other version gets
            // ViewShipmentPage.
            if (Main.currentCompany.ApiVersion==7)
            {
                await Navigation.PushModalAsync(new ViewShipmentPage7(selectedShipment));
            } else
            {
                await Navigation.PushModalAsync(new ViewShipmentPage(selectedShipment));
            }
            // The await finishes once the modal page has been pushed, not when it closes, so the
            // spinner only covers the opening.
            spnrPending.IsVisible = false;
            spnrPending.IsRunning = false;
        }

        /// <summary>
        /// The sender is cast to ListView, so this handler must be attached to a ListView.
        /// </summary>
        private void LstPending_Refreshing(object sender, EventArgs e)
        {
            Main.activeShipments.ReCalcShipments();
            ((ListView)sender).IsRefreshing = false;
        }

        private async void btnPendingBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Each scan uses a new scanner from GetScanner.
                Result result = await GetScanner().Scan();
                // A cancelled scan gives a null result, which HandleResult turns into an empty
                // string, so the search text is cleared.
                srchPending.Text = HandleResult(result);
            }
            catch (Exception ex)
            {
                // Any error from the scanner is shown to the user as an alert with its message,
                // and the search text is left unchanged.
                await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
            }
        }
       
        #endregion

        #region Delivered

        /// <summary>
        /// Works like the pending handler, but for the delivered list and its spinner.
        /// </summary>
        private async void LstDelivered_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            spnrDelivered.IsVisible = true;
            spnrDelivered.IsRunning = true;
            Shipment selectedShipment = (Shipment)e.SelectedItem;
            selectedShipment.DataChanged -= OnDataChanged;
            selectedShipment.DataChanged += OnDataChanged;
            LstDelivered.SelectedItem = null;
            if (Main.currentCompany.ApiVersion == 7)
            {
                await Navigation.PushModalAsync(new ViewShipmentPage7(selectedShipment));
            } else
            {
                await Navigation.PushModalAsync(new ViewShipmentPage(selectedShipment));
            }
            spnrDelivered.IsVisible = false;
            spnrDelivered.IsRunning = false;
        }

        private void LstDelivered_Refreshing(object sender, EventArgs e)
        {
            Main.activeShipments.ReCalcShipments();
            ((ListView)sender).IsRefreshing = false;
        }

        private async void btnDeliveredBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                Result result = await GetScanner().Scan();
                srchDelivered.Text = HandleResult(result);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
            }
        }

        #endregion

        #region Not Delivered

        /// <summary>
        /// Works like the pending handler, but for the not-delivered list and its spinner.
        /// </summary>
        private async void LstNotDelivered_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            spnrNotDelivered.IsVisible = true;
            spnrNotDelivered.IsRunning = true;
            Shipment selectedShipment = (Shipment)e.SelectedItem;
            selectedShipment.DataChanged -= OnDataChanged;
            selectedShipment.DataChanged += OnDataChanged;
            LstNotDelivered.SelectedItem = null;
            if (Main.currentCompany.ApiVersion == 7)
            {
                await Navigation.PushModalAsync(new ViewShipmentPage7(selectedShipment));
            } else
            {
                await Navigation.PushModalAsync(new ViewShipmentPage(selectedShipment));
            }
            spnrNotDelivered.IsVisible = false;
            spnrNotDelivered.IsRunning = false;
        }

        private void LstNotDelivered_Refreshing(object sender, EventArgs e)
        {
            Main.activeShipments.ReCalcShipments();
            ((ListView)sender).IsRefreshing = false;
        }

        private async void btnNotDeliveredBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                Result result = await GetScanner().Scan();
                srchNotDelivered.Text = HandleResult(result);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
            }
        }

        #endregion

        #region Delivery Group

        /// <summary>
        /// Works like the pending handler, but for the delivery-group list and its spinner.
        /// </summary>
        private async void LstDeliveryGroup_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            spnrDeliveryGroup.IsVisible = true;
            spnrDeliveryGroup.IsRunning = true;
            Shipment selectedShipment = (Shipment)e.SelectedItem;
            selectedShipment.DataChanged -= OnDataChanged;
            selectedShipment.DataChanged += OnDataChanged;
            LstDeliveryGroup.SelectedItem = null;
            if (Main.currentCompany.ApiVersion == 7)
            {
                await Navigation.PushModalAsync(new ViewShipmentPage7(selectedShipment));
            } else
            {
                await Navigation.PushModalAsync(new ViewShipmentPage(selectedShipment));
            }
            spnrDeliveryGroup.IsVisible = false;
            spnrDeliveryGroup.IsRunning = false;
        }

        private void LstDeliveryGroup_Refreshing(object sender, EventArgs e)
        {
            Main.activeShipments.ReCalcShipments();
            ((ListView)sender).IsRefreshing = false;
        }

        private async void btnDeliveryGroupBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                Result result = await GetScanner().Scan();
                srchDeliveryGroup.Text = HandleResult(result);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
            }
        }

        #endregion



        /// <summary>
        /// Turns a scan result into search text: a null result gives "" and any other result gives
        /// its decoded Text.
        /// </summary>
        private string HandleResult(Result result)
        {
            if (result != null)
                return result.Text;
            else
                return "";
        }

        private MobileBarcodeScanner GetScanner()
        {
            // A new scanner is built on every call, so no scanner state carries over between
            // scans.
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();
            // These prompt strings are hard-coded, while the alerts above take their text from
            // AppResources.
            scanner.TopText = "Hold the camera up to the barcode\nAbout 6 inches away";
            scanner.BottomText = "Wait for the barcode to automatically scan!";
            scanner.FlashButtonText = "flash";

            return scanner; 
        }
    }
}
