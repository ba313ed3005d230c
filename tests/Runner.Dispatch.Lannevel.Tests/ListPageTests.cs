/*
 * Tests of the shipment, pickup, call and link pages drive the signed-in app through the phone's
 * touches, then check the lists, alerts, stored call logs, the server's records and the phone's
 * printed output. Most start with SignInAndSync, which puts the seed runner's shipments 1001 to
 * 1005 and pickups 501 and 502 on the phone. Some stop the server after syncing to follow the
 * offline path, where the app keeps its work in the local database. The last theory sets
 * Main.settings directly and needs no sign-in.
 */
using System;
using System.IO;
using System.Linq;
using Plugin.Geolocator;
using Plugin.Messaging;
using Runner.Dispatch.Lannevel.Pages;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.ViewModels;
using Xamarin.Forms;
using Xunit;
using ZXing.Mobile;

namespace Runner.Dispatch.Lannevel.Tests
{
    /// <summary>The shipments, pickups, call, links pages and the tracking behind them.</summary>
    public class ListPageTests : AppTest
    {
        /// <summary>
        /// Turns each list item into its AWB or its pickup ID; any item that is neither a Shipment
        /// nor a Pickup fails the cast.
        /// </summary>
        string[] Rows(string list) => Control<ListView>(list).ItemsSource.Cast<object>()
            .Select(item => item is Shipment s ? s.AWB : ((Pickup)item).PickupID.ToString()).ToArray();

        [Fact]
        public void TheShipmentTabsSplitByStatusAndGroup()
        {
            SignInAndSync();
            Do(() => Phone.Tap("btnShipments"));
            Assert.Equal(new[] { "1001", "1002", "1003" }, Rows("LstPending"));
            Assert.Equal(new[] { "1004", "1005" }, Rows("LstDeliveryGroup"));
            // The tab titles are counts: three pending, two in the delivery group and none in the
            // two middle tabs.
            Assert.Equal(new[] { "3", "0", "0", "2" }, Page<ShipmentsPage>().Children.Select(tab => tab.Title));
            // The first label in a pending row's grid shows the AWB.
            Assert.Equal("1001", ((Grid)((ViewCell)Phone.Row("LstPending", 0)).View).Children.OfType<Label>().First().Text);
        }

        [Fact]
        public void SearchCoversAwbNameAddressAndPhonesAndTakesAScannedCode()
        {
            SignInAndSync();
            Do(() => Phone.Tap("btnShipments"));
            // The search matches a word of the address, a phone number and a name; each search
            // replaces the previous one.
            Do(() => Phone.Type("srchPending", "tahrir"));
            Assert.Equal(new[] { "1001" }, Rows("LstPending"));
            Do(() => Phone.Type("srchPending", "01033334444"));
            Assert.Equal(new[] { "1003" }, Rows("LstPending"));
            Do(() => Phone.Type("srchPending", "karim"));
            Assert.Equal(new[] { "1002" }, Rows("LstPending"));
            // The queued code is what the fake scanner returns, and it lands in the search bar and
            // filters as if typed.
            MobileBarcodeScanner.QueuedCodes.Enqueue("1001");
            Do(() => Phone.Tap("btnPendingBarcode"));
            Assert.Equal("1001", Control<SearchBar>("srchPending").Text);
            Assert.Equal(new[] { "1001" }, Rows("LstPending"));
        }

        [Fact]
        public void TheBackButtonClearsAllFourSearches()
        {
            SignInAndSync();
            Do(() => Phone.Tap("btnShipments"));
            Do(() => Phone.Type("srchPending", "tahrir"));
            Do(() => Phone.Type("srchDeliveryGroup", "nothing"));
            Do(() => Phone.Back());
            Assert.Equal("", Main.activeShipments.PendingFilter);
            Assert.Equal("", Main.activeShipments.DeliveryGroupFilter);
            // The group still counts two after the filters are cleared, so clearing a search does
            // not change the underlying lists.
            Assert.Equal(2, Main.activeShipments.NoOfDeliveryGroup);
        }

        [Fact]
        public void RowButtonsAddToAndRemoveFromTheDeliveryGroup()
        {
            SignInAndSync();
            Do(() => Phone.Tap("btnShipments"));
            // Tapping the button on pending row 0 moves 1001 into the group, which then reads
            // 1001, 1004, 1005, and the flag is stored in the database.
            Do(() => Phone.RowTap("LstPending", 0));
            Assert.Equal(new[] { "1002", "1003" }, Rows("LstPending"));
            Assert.Equal(new[] { "1001", "1004", "1005" }, Rows("LstDeliveryGroup"));
            Assert.True(Main.DB.Find<Shipment>("1001").DeliveryGroupAWB);
            // Row 1 of the group is now 1004, so this tap sends 1004 back to the pending list.
            Do(() => Phone.RowTap("LstDeliveryGroup", 1));
            Assert.Equal(new[] { "1001", "1005" }, Rows("LstDeliveryGroup"));
            Assert.Contains("1004", Rows("LstPending"));
        }

        [Fact]
        public void PullToRefreshRecountsAndEnds()
        {
            SignInAndSync();
            Do(() => Phone.Tap("btnShipments"));
            // The status is changed in memory behind the page's back, so only the refresh can drop
            // 1001 from the pending list.
            Main.shipments.First(s => s.AWB == "1001").StatusID = 6;
            Do(() => Phone.Refresh("LstPending"));
            Assert.Equal(new[] { "1002", "1003" }, Rows("LstPending"));
            Assert.False(Control<ListView>("LstPending").IsRefreshing);
        }

        [Fact]
        public void CallSmsAndWhatsAppEachWriteTheirCallLog()
        {
            SignInAndSync();
            string printed = Printed(() =>
            {
                Do(() => Phone.Tap("btnShipments"));
                Do(() => Phone.Select("LstPending", 0));
                Do(() => Phone.Tap("lblMobile"));
                Page<CallOrSMSPage>();
                Do(() => Phone.Tap("BtnSendSMS"));
                // Sending an SMS with no template chosen only raises an alert and writes no log.
                Assert.Equal("Error ! | Select SMS Template", Phone.Alerts.Single());
                Do(() => Phone.Tap("BtnPlacePhoneCall"));
                // Time passes between the call and the next touch, as it does before the WhatsApp
                // tap.
                Phone.Wait(1.1);
                Do(() => Phone.Pick("pkrSMSTemplate", 1));
                Do(() => Phone.Tap("BtnSendSMS"));
                Phone.Wait(1.1);
                Do(() => Phone.Tap("BtnSendWhatsApp"));
            });
            var logs = Main.DB.Table<CommLog>().OrderBy(l => l.CommTypeID).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, logs.Select(l => l.CommTypeID));
            // The call has no template; the SMS and the WhatsApp message both use the template
            // picked at index 1, which has ID 2.
            Assert.Equal(new[] { 0, 2, 2 }, logs.Select(l => l.SMSTemplateID));
            Assert.All(logs, l => Assert.Equal(("1001", "01011112222"), (l.AWB, l.PhoneNumber)));
            Assert.Contains("[phone] SMS sent to 01011112222: I am at your door", printed);
            // The WhatsApp link puts 20 before the full number, so 01011112222 becomes
            // 2001011112222, and the template text is URL-encoded with %20 for spaces.
            Assert.Contains("[phone] open https://wa.me/2001011112222?text=I%20am%20at%20your%20door", printed);
        }

        [Fact]
        public void WithoutBackgroundSmsTheComposeScreenOpensAndTheSmsIsLogged()
        {
            SignInAndSync();
            CrossMessaging.Current.SmsMessenger.CanSendSmsInBackground = false;
            string printed = Printed(() =>
            {
                Do(() => Phone.Tap("btnShipments"));
                Do(() => Phone.Select("LstPending", 0));
                Do(() => Phone.Tap("lblMobile"));
                Do(() => Phone.Pick("pkrSMSTemplate", 1));
                Do(() => Phone.Tap("BtnSendSMS"));
            });
            Assert.Contains("[phone] SMS compose to 01011112222: I am at your door", printed);
            // The compose path still writes exactly one SMS log.
            Assert.Equal(2, Main.DB.Table<CommLog>().Single().CommTypeID);
        }

        [Fact]
        public void TheSharedCallRoutineOpensTheCallPage()
        {
            SignInAndSync();
            // The number "10 1111 2222" loses its spaces and gains a leading zero, giving
            // 01011112222.
            Do(() => Main.CallOrSMSAsync("10 1111 2222"));
            Assert.Equal("01011112222", Page<CallOrSMSPage>().PhoneNumber);
        }

        [Fact]
        public void PickupListsSplitByTypeAndSearch()
        {
            SignInAndSync();
            Do(() => Phone.Tap("btnPickup"));
            Assert.Equal(new[] { "501" }, Rows("LstNormal"));
            Assert.Equal(new[] { "502" }, Rows("LstCToC"));
            // The filter is set on the view model directly rather than typed into a search bar.
            Main.activePickups.CToCFilter = "canal";
            Assert.Equal(new[] { "502" }, Rows("LstCToC"));
            Main.activePickups.CToCFilter = "market";
            Assert.Empty(Rows("LstCToC"));
        }

        [Fact]
        public void APickupNeedsAStatusAndAnAwbCount()
        {
            SignInAndSync();
            var pickup = Main.pickups.Single(p => p.PickupID == 501);
            Do(() => Phone.Tap("btnPickup"));
            Do(() => Phone.Select("LstNormal", 0));
            Assert.Equal("Shop One", Control<Label>("lblAccountName").Text);
            // Saving with no status gives the first alert; saving again with a status but zero
            // AWBs gives the second.
            Do(() => Phone.Tap("BtnSavePickup"));
            Do(() => Phone.Pick("pkrStatus", 0));
            Do(() => Phone.Type("txtActualAWBs", "0"));
            Do(() => Phone.Tap("BtnSavePickup"));
            Assert.Equal(new[] { "Error ! | Select Status", "Error ! | Enter any Scanned AWBs" }, Phone.Alerts);
            // Neither failed save marked the pickup updated.
            Assert.False(pickup.Updated);

            Do(() => Phone.Type("txtActualAWBs", "3"));
            Do(() => Phone.Tap("BtnSavePickup"));
            // After the save the app returns to the pickups page, which is checked after half a
            // second.
            Phone.Wait(0.5);
            Page<PickupsPage>();
            Assert.Equal(3, pickup.ActualAWBs);
            Assert.Equal(501, (int)Newtonsoft.Json.Linq.JObject.Parse(pickup.JsonData)["PickupID"]);
            // The saved pickup leaves the open list, which is why the test kept its own reference
            // to it.
            Assert.DoesNotContain(Main.pickups, p => p.PickupID == 501);
        }

        [Fact]
        public void ACodPickupIsSavedOnlyOnceTheCashIsConfirmed()
        {
            SignInAndSync();
            // With the server stopped, the COD save is judged on the phone and stored locally.
            StopServer();
            var pickup = Main.pickups.Single(p => p.PickupID == 502);
            Do(() => Phone.Tap("btnPickup"));
            Do(() => Phone.Tab(1));
            Do(() => Phone.Select("LstCToC", 0));
            Do(() => Phone.Pick("pkrStatus", 0));
            Do(() => Phone.Type("txtActualAWBs", "1"));
            // Only the next confirm is declined, so the first save stops, and the second confirm,
            // with no queued answer, lets the save through.
            Phone.AnswerNext(false);
            Do(() => Phone.Tap("BtnSavePickup"));
            Assert.False(pickup.Updated);
            Do(() => Phone.Tap("BtnSavePickup"));
            Assert.True(pickup.Updated);
            Assert.True(Main.DB.Find<Pickup>(502).Updated);
            // Each save attempt asks the same COD question.
            Assert.Equal(new[] { "Warning ! | Confirm COD", "Warning ! | Confirm COD" }, Phone.Alerts);
        }

        [Fact]
        public void LinksShowByLanguageAndOpenInTheBrowser()
        {
            SignInAndSync();
            Do(() => Phone.Tap("btnLinks"));
            var row = (ViewCell)Phone.Row("MyListView", 0);
            var labels = Runner.Dispatch.Lannevel.Host.HeadlessPlatform.Descendants(row.View).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text);
            Assert.Equal(new[] { "Runner handbook", "Rules of the road" }, labels);
            // Selecting the first link prints the browser line with the handbook address.
            Assert.Contains("[phone] browser https://www.example.com/handbook", Printed(() => Do(() => Phone.Select("MyListView", 0))));
        }

        [Fact]
        public void EventTrackingSendsEveryMovedFixLive()
        {
            SignInAndSync();
            Do(() => CrossGeolocator.Current.MoveTo(30.05, 31.23));
            Do(() => CrossGeolocator.Current.MoveTo(30.05, 31.24));
            // A third fix at the same place as the second is not sent, so only moved fixes reach
            // the server.
            Do(() => CrossGeolocator.Current.MoveTo(30.05, 31.24));
            Phone.Wait(1);
            Assert.Equal(new[] { 31.23, 31.24 }, Server.LiveLocations.Select(l => (double)l["Longitude"]));
        }

        [Fact]
        public void AFixThatCannotBeSentIsStoredForTheNextSync()
        {
            SignInAndSync();
            // With the server down the live send fails, so the fix is kept with UpdateLiveLocation
            // false for the next sync.
            StopServer();
            Do(() => CrossGeolocator.Current.MoveTo(30.1, 31.2));
            var track = Main.DB.Table<LocationTrack>().Single();
            Assert.Equal((30.1, 31.2, false), (track.Latitude, track.Longitude, track.UpdateLiveLocation));
        }

        [Fact]
        public void AVisitWithNoFixIsSavedAtTheLastKnownPosition()
        {
            SignInAndSync();
            Do(() => CrossGeolocator.Current.MoveTo(30.1, 31.2));
            // With geolocation off, no fresh fix is available, so the visit falls back to the last
            // fix at 30.1, 31.2.
            CrossGeolocator.Current.IsGeolocationEnabled = false;
            // ContinueWith turns the save into a Task of bool that completes even if the save
            // faults, so Run can take it and wait.
            Run(TrackLocation.SaveVisitLocation(Shipment("1001")).ContinueWith(save => save.IsCompleted));
            // Exactly one of the live entries is a visit, and it carries AWB 1001.
            var visit = Assert.Single(Server.LiveLocations, l => (bool)l["IsVisit"]);
            Assert.Equal(("1001", 30.1), ((string)visit["AWB"], (double)visit["Latitude"]));
        }

        [Theory]
        [InlineData(null, null, "event", 0)]
        [InlineData("1", "30000", "timer", 30000)]
        [InlineData("0", "30000", "event", 30000)]
        public void TrackingModeAndIntervalComeFromSettings7000And7001(string mode, string interval, string expectedMode, int expectedInterval)
        {
            // The settings are replaced outright; a missing mode gives "event" and a missing
            // interval gives 0, while "1" selects the timer and "0" keeps events.
            Main.settings = new System.Collections.Generic.List<Setting>();
            if (mode != null)
                Main.settings.Add(new Setting { SettingID = 7000, SettingValue = mode });
            if (interval != null)
                Main.settings.Add(new Setting { SettingID = 7001, SettingValue = interval });
            Assert.Equal(expectedMode, Main.GetTrackingMode());
            Assert.Equal(expectedInterval, Main.GetTrackingInterval());
        }
    }
}
