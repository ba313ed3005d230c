/*
 * Shows processed shipments on two tabs, delivered and not delivered, both bound to the shared
 * Shared.Main.activeProcessedShipments object. The constructor binds that object and recalculates
 * its lists, and pull-to-refresh on either list runs the same recalculation. Picking a row opens a
 * modal detail page for that shipment. Each tab's barcode button writes the scanned text into that
 * tab's srch field.
 */
using System;
using Runner.Dispatch.Lannevel.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Runner.Dispatch.Lannevel.Resources;
using ZXing;
using ZXing.Mobile;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProcessedShipmentsPage : TabbedPage
    {
        public ProcessedShipmentsPage ()
        {
            InitializeComponent ();

            Appearing += EventPage_OnAppearing;

            BindingContext = Shared.Main.activeProcessedShipments;
			Shared.Main.activeProcessedShipments.ReCalcProcessedShipments();
        }

        private void EventPage_OnAppearing (object sender, EventArgs e)
        {
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
			// The filters live on the shared object rather than on this page, so clearing them
			// here stops them from carrying over to the next time the page is built.
			Shared.Main.activeProcessedShipments.DeliveredFilter = "";
			Shared.Main.activeProcessedShipments.NotDeliveredFilter = "";
            // Returning true tells Xamarin.Forms the back press was handled, after the base
            // handler has run.
            return true;
        }

        async void LstDelivered_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
			// Setting SelectedItem to null below fires this event again with a null item, and this
			// return ends that second call.
			if (e.SelectedItem == null)
            {
                return;
            }

			spnrDelivered.IsVisible = true;
			spnrDelivered.IsRunning = true;
			
            // The cast throws if the list ever holds an item that is not ShipmentData.
            ShipmentData shipmentData = (ShipmentData)e.SelectedItem;

            //Deselect Item
            LstDelivered.SelectedItem = null;

            // The spinner stays visible until the modal push completes.
            await Navigation.PushModalAsync(new ViewProcessedShipmentPage(shipmentData));
			
			spnrDelivered.IsVisible = false;
			spnrDelivered.IsRunning = false;
        }

        void LstDelivered_Refreshing(object sender, EventArgs e)
        {
            // The recalculation runs synchronously, and IsRefreshing is then cleared so the pull
            // indicator stops.
            Shared.Main.activeProcessedShipments.ReCalcProcessedShipments();
            ((ListView)sender).IsRefreshing = false;
        }

        async void btnDeliveredBarcode_Clicked(object sender, EventArgs e)
        {
            // Scanner errors are shown as an alert with the exception message, so the async void
            // handler does not throw.
            try
            {
                var scanner = GetScanner();
                var result = await scanner.Scan();
                // HandleResult turns a null result into an empty string, which clears the field.
                srchDelivered.Text = HandleResult(result);
            }

            catch (Exception ex)
            {
				await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
            }
        }

		/// <summary>
		/// Mirrors LstDelivered_ItemSelected for the not-delivered list and its own spinner.
		/// </summary>
		async void LstNotDelivered_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem == null)
			{
				return;
			}

			spnrNotDelivered.IsVisible = true;
			spnrNotDelivered.IsRunning = true;

			ShipmentData shipmentData = (ShipmentData)e.SelectedItem;

			//Deselect Item
			LstNotDelivered.SelectedItem = null;

			await Navigation.PushModalAsync(new ViewProcessedShipmentPage(shipmentData));

			spnrNotDelivered.IsVisible = false;
			spnrNotDelivered.IsRunning = false;
		}

		void LstNotDelivered_Refreshing(object sender, EventArgs e)
		{
			Shared.Main.activeProcessedShipments.ReCalcProcessedShipments();
			((ListView)sender).IsRefreshing = false;
		}

		async void btnNotDeliveredBarcode_Clicked(object sender, EventArgs e)
		{
			try
			{
				var scanner = GetScanner();
				var result = await scanner.Scan();
				srchNotDelivered.Text = HandleResult(result);
			}

			catch (Exception ex)
			{
				await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
			}
		}

		string HandleResult(Result result)
		{
			if (result != null)
				return result.Text;
			return "";
		}

        /// <summary>
        /// A new scanner is built for every scan, with fixed English prompt texts rather than
        /// AppResources strings.
        /// </summary>
        MobileBarcodeScanner GetScanner()
        {
			//Initialize the scanner first so it can track the current context
			var scanner = new MobileBarcodeScanner();

			//The text to show on the scanner page
			scanner.TopText = "Hold the camera up to the barcode\nAbout 6 inches away";

			//The text to show under the scanner frame
			scanner.BottomText = "Wait for the barcode to automatically scan!";
			scanner.FlashButtonText = "flash";
			
			return scanner;
        }
    }
}
