/*
 * Main dashboard for a signed-in runner. It recalculates the shared shipment and pickup lists,
 * binds to the shipments, and sends the user back to LoginPage when no company or session is
 * present. Navigation and sync buttons open modal pages or refresh data only after a GPS check
 * passes. The visibility of the ready-for-orders panel and the location-tracking flag are kept in
 * Preferences, so a new MainPage restores them and logout resets them.
 */
using Runner.Dispatch.Lannevel.Helpers;
using Runner.Dispatch.Lannevel.Resources;
using Runner.Dispatch.Lannevel.Shared;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Runner.Dispatch.Lannevel.Service;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {

        public MainPage()
        {
            // Recalculation runs before InitializeComponent, so the shared lists are current when
            // the XAML binds to them.
            Shared.Main.activeShipments.ReCalcShipments();
            Shared.Main.activePickups.ReCalcPickups();

            InitializeComponent();
            // A company counts as missing when it is null, has a ClientID of zero or less, or has
            // an empty name; in that case no Appearing handler or binding is set up.
            if (Shared.Main.currentCompany == null || Shared.Main.currentCompany.ClientID <= 0 || Shared.Main.currentCompany.CompanyName == "")
            {
                Application.Current.MainPage = new LoginPage();
            }
            else
            {
                this.Appearing += EventPage_OnAppearing;
                this.BindingContext = Shared.Main.activeShipments;
                Shared.Main.UpdateTokenFCM();

                stkReadyForOrdes.IsVisible = Preferences.Get("stkReadyForOrdesIsVisible", false);
                // If the stored flag is true, this changes the switch, which in Xamarin.Forms
                // raises its Toggled event; any attached handler, such as LocationSwitch_Toggled,
                // then runs as if the user had flipped it.
                LocationSwitch.IsToggled = Preferences.Get("LocationTrackingEnabled", false);

            }

        }

        void EventPage_OnAppearing(object sender, EventArgs e)
        {
            try {

                // Unlike the constructor, this also needs a session, so a page that was built
                // while a session existed returns to login once the session is gone.
                if (Shared.Main.currentCompany == null || Shared.Main.session == null)
                {
                    Application.Current.MainPage = new LoginPage();
                }
                else
                {
                    lblTitle.Text = Runner.Dispatch.Lannevel.Shared.Main.GetTitle();
                    // The result of the GPS check is not used here.
                    Shared.Main.IsValidGPS(true);
                }
            }  catch (Exception)  { }
        }

        private async void btnShipments_Clicked(object sender, EventArgs e)
        {
            // A failed GPS check ends the click with no navigation.
            if (!Shared.Main.IsValidGPS(true))
                return;

            await Navigation.PushModalAsync(new ShipmentsPage());
        }

        private async void btnLinks_Clicked(object sender, EventArgs e)
        {
            if (!Shared.Main.IsValidGPS(true))
                return;

            await Navigation.PushModalAsync(new LinksPage());
        }

        private async void btnPickup_Clicked(object sender, EventArgs e)
        {
            if (!Shared.Main.IsValidGPS(true))
                return;

            await Navigation.PushModalAsync(new PickupsPage());
        }

        private async void btnSync_Clicked(object sender, EventArgs e)
        {
            if (!Shared.Main.IsValidGPS(true))
                return;

            if (await DisplayAlert(AppResources.MainPage_SyncTitle, AppResources.MainPage_SyncMessage, AppResources.General_OK, AppResources.General_Cancel))
            {

                spnrPending.IsVisible = true;
                spnrPending.IsRunning = true;
                await DoSyncData();

                // This runs only after DoSyncData has hidden the spinner and its result alert has
                // been closed; the value is saved so the constructor can restore the panel later.
                bool isReady = Shared.Main.GetIsReadyForOrders();
                stkReadyForOrdes.IsVisible = isReady;
                Preferences.Set("stkReadyForOrdesIsVisible", isReady);
            }
        }

        private async Task DoSyncData()
        {
            bool err = false;
            // Runner data is fetched and the lists recalculated only when the update returns true;
            // the result of GetRunnerData does not affect which alert is shown.
            if (await Shared.Main.UpdateRunnerData())
            {
                await Shared.Main.GetRunnerData();
                Runner.Dispatch.Lannevel.Shared.Main.activeShipments.ReCalcShipments();
                Runner.Dispatch.Lannevel.Shared.Main.activePickups.ReCalcPickups();
            }
            else
            {
                err = true;
            }

            // The spinner is hidden here rather than by the caller, before either alert appears.
            spnrPending.IsVisible = false;
            spnrPending.IsRunning = false;
            if (err)
            {
                await DisplayAlert(AppResources.General_Error, AppResources.MainPage_SyncError, AppResources.General_OK);
            }
            else
            {
                await DisplayAlert(AppResources.General_Success, AppResources.MainPage_SyncSuccess, AppResources.General_OK);
            }
        }

        private async void btnLogout_Clicked(object sender, EventArgs e)
        {
            // The service is looked up before the confirmation prompt and may be null, which is
            // why every use checks for null.
            ILocationService locationService = DependencyService.Get<ILocationService>();
            
            if (await DisplayAlert(AppResources.MainPage_LogoutTitle, AppResources.MainPage_LogoutMessage, AppResources.General_OK, AppResources.General_Cancel))
            {
                spnrPending.IsVisible = true;
                spnrPending.IsRunning = true;
                if (locationService != null)
                    locationService.Stop();

                // Tracking stops first, then ready-for-orders, then the logout call, each awaited
                // in turn before the UI is cleared.
                await Shared.Main.StopReadyForOrders();
                await Shared.Main.Logout();
                spnrPending.IsVisible = false;
                spnrPending.IsRunning = false;

                // Resetting both flags makes the next MainPage start with the panel hidden and the
                // switch off.
                Preferences.Set("stkReadyForOrdesIsVisible", false);
                Preferences.Set("LocationTrackingEnabled", false);

                Application.Current.MainPage = new LoginPage();
            }

        }

        private async void btnProcessedShipments_Clicked(object sender, EventArgs e)
        {
            if (!Shared.Main.IsValidGPS(true))
                return;

            await Navigation.PushModalAsync(new ProcessedShipmentsPage());
        }

        private void LocationSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // The service may be null; the preference below is still written in that case.
            var locationService = DependencyService.Get<ILocationService>();
            if (e.Value)
            {
                // Turning the switch on with invalid GPS turns it back off, which stores the flag
                // as off, and no tracking starts.
                if (!Shared.Main.IsValidGPS(true))
                {
                    LocationSwitch.IsToggled = false;
                    return;
                }

                if (locationService != null)
                    locationService.Start();
            }
            else
            {
                if (locationService != null)
                    locationService.Stop();
            }

            Preferences.Set("LocationTrackingEnabled", e.Value);

           
        }
    }
}
