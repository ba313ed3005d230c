/*
 * Exercises the shipment detail pages. Each test opens a shipment from a list on the shipments
 * page, sets its outcome controls and saves. It then checks the Shipment object, its JsonData,
 * Main.processedShipments and what the server received. Deliver opens a shipment, turns on the
 * delivered switch and picks a recipient type. Save taps the save button and waits. Tests that
 * call StopServer after syncing check local saving only; the others also check the server's copy.
 * Shipments 1001 to 1005 belong to the first company; 2001 and 2003 belong to the 190201 company,
 * whose page is ViewShipmentPage7.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Runner.Dispatch.Lannevel.Pages;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Runner.Dispatch.Lannevel.Tests
{
    /// <summary>The shipment pages, opened from the shipments page as the runner opens them.</summary>
    public class ShipmentPageTests : AppTest
    {
        /// <summary>
        /// The list name and tab index must match each other. The calls pair pending with tab 0,
        /// delivered with 1, not delivered with 2 and delivery group with 3. The row is chosen by
        /// its position in the list's ItemsSource, found by AWB.
        /// </summary>
        void Open(string awb, string list = "LstPending", int tab = 0)
        {
            // Tapping the shipments button only when another page is on top lets Open be called
            // again after a save returns to the shipments page.
            if (!(Phone.TopPage is ShipmentsPage))
                Do(() => Phone.Tap("btnShipments"));
            Do(() => Phone.Tab(tab));
            var rows = Control<ListView>(list).ItemsSource.Cast<Shipment>().ToList();
            Do(() => Phone.Select(list, rows.FindIndex(s => s.AWB == awb)));
        }

        void Deliver(string awb, int recipient = 0)
        {
            Open(awb);
            Do(() => Phone.Toggle("swchDelivered"));
            // Recipient index 0 needs nothing more. Index 1 requires a name and an ID number, as
            // DeliveredNeedsRecipientNameAndAValidId shows.
            Do(() => Phone.Pick("pkrRecipient", recipient));
        }

        void Save()
        {
            Do(() => Phone.Tap("BtnSaveShipment"));
            // The wait comes before any assertion that reads the saved state.
            Phone.Wait(0.5);
        }

        [Fact]
        public void DeliveringAShipmentSavesItAndSyncsIt()
        {
            SignInAndSync();
            // The Shipment object is taken before the page work and read again afterward, so these
            // tests expect the save to update that same object.
            var shipment = Shipment("1001");
            Deliver("1001");
            Save();

            Page<ShipmentsPage>();
            Assert.Equal(5, shipment.StatusID);
            Assert.Equal("Mona Fathy", shipment.RecipientName);
            // JsonData holds a JSON copy of the shipment that includes its AWB.
            Assert.Equal("1001", (string)JObject.Parse(shipment.JsonData)["AWB"]);
            Assert.Equal(5, (int)Server.Shipment("1001")["StatusID"]);
            Assert.Contains(Main.processedShipments, p => p.AWB == "1001" && p.StatusID == 5);
            // The server also receives a live location for the shipment with IsVisit set.
            Assert.Contains(Server.LiveLocations, l => (string)l["AWB"] == "1001" && (bool)l["IsVisit"]);
        }

        [Fact]
        public void DeliveredNeedsRecipientNameAndAValidId()
        {
            SignInAndSync();
            var shipment = Shipment("1002");
            Open("1002");
            Do(() => Phone.Toggle("swchDelivered"));
            // Three save attempts are refused in turn. The first has no recipient picked, the
            // second has recipient index 1 without a name, and the third has the ID "12345".
            Do(() => Phone.Tap("BtnSaveShipment"));
            Do(() => Phone.Pick("pkrRecipient", 1));
            Do(() => Phone.Tap("BtnSaveShipment"));
            Do(() => Phone.Type("txtRecipient", "Aunt Samia"));
            Do(() => Phone.Type("txtIDNO", "12345"));
            Do(() => Phone.Tap("BtnSaveShipment"));
            Assert.Equal(new[] { "Select Reciepnt", "Please enter Recipient name", "This ID No. is not Valid" },
                Phone.Alerts.Select(a => a.Split(" | ")[1]));
            // Status 4 is the pending status, kept while every save is refused.
            Assert.Equal(4, shipment.StatusID);

            // A 14-digit ID is accepted and stored both on the shipment and in its JsonData.
            Do(() => Phone.Type("txtIDNO", "29001011234567"));
            Save();
            Assert.Equal(5, shipment.StatusID);
            Assert.Equal("29001011234567", shipment.IDNO);
            Assert.Equal("29001011234567", (string)JObject.Parse(shipment.JsonData)["IDNO"]);
        }

        [Fact]
        public void APassportNumberNeedsNoPattern()
        {
            SignInAndSync();
            var shipment = Shipment("1002");
            Deliver("1002");
            // The passport switch shows the passport label and lets a non-numeric ID like
            // "A1234567" pass.
            Do(() => Phone.Toggle("swchIsPassport"));
            Assert.True(Control<Label>("lblPassport").IsVisible);
            Do(() => Phone.Type("txtIDNO", "A1234567"));
            Save();
            Assert.True(shipment.IsPassport);
            Assert.Equal(5, shipment.StatusID);
        }

        [Fact]
        public void NotDeliveredNeedsAReasonAndKeepsTheNotes()
        {
            SignInAndSync();
            var shipment = Shipment("1001");
            Open("1001");
            Do(() => Phone.Tap("btnNotDelivered"));
            Do(() => Phone.Tap("BtnSaveShipment"));
            // Saving a not-delivered outcome without a reason raises one "Select Reason" alert.
            Assert.EndsWith("Select Reason", Phone.Alerts.Single());
            Do(() => Phone.Pick("pkrReasons", 1));
            Do(() => Phone.Type("txtUpdateNotes", "Gate closed"));
            Save();
            Assert.Equal(6, shipment.StatusID);
            // Reason picker index 1 gives ReasonID 2, and the notes reach the server as
            // UpdateNotes.
            Assert.Equal(2, shipment.ReasonID);
            Assert.Equal("Gate closed", (string)Server.Shipment("1001")["UpdateNotes"]);
        }

        [Fact]
        public void ReopeningAnOutcomeShowsItsSwitchAndSavingKeepsIt()
        {
            SignInAndSync();
            // With the server stopped, the saves here stay local.
            StopServer();
            Open("1001");
            Do(() => Phone.Tap("btnNotDelivered"));
            Do(() => Phone.Pick("pkrReasons", 0));
            Save();
            Open("1001", "LstNotDelivered", 2);
            // Reopening from the not-delivered list on tab 2 must restore the switch and show its
            // section.
            Assert.True(Control<Switch>("swchNotDelivered").IsToggled);
            Assert.True(Control<StackLayout>("stckNotDelivered").IsVisible);
            Save();
            Assert.Equal(6, Shipment("1001").StatusID);
        }

        [Fact]
        public void ASecondSaveReplacesTheProcessedCopy()
        {
            SignInAndSync();
            StopServer();
            Deliver("1001");
            Save();
            Open("1001", "LstDelivered", 1);
            Do(() => Phone.Tap("btnNotDelivered"));
            Do(() => Phone.Pick("pkrReasons", 0));
            Save();
            // Assert.Single returns the only processed copy for 1001, which now carries status 6
            // from the second save.
            Assert.Equal(6, Assert.Single(Main.processedShipments, p => p.AWB == "1001").StatusID);
        }

        [Fact]
        public void SavingWithNoOutcomeResetsToPending()
        {
            SignInAndSync();
            StopServer();
            Deliver("1001");
            Save();
            Open("1001", "LstDelivered", 1);
            // Turning delivered off again leaves no outcome, so the save resets the status to 4
            // and empties the recipient name.
            Do(() => Phone.Toggle("swchDelivered"));
            Save();
            Assert.Equal(4, Shipment("1001").StatusID);
            Assert.Equal("", Shipment("1001").RecipientName);
        }

        [Fact]
        public void ADeliveryGroupSaveUpdatesEveryShipmentInTheGroup()
        {
            SignInAndSync();
            StopServer();
            // 1004 is opened from the delivery-group list on tab 3. Saving it must raise one
            // warning and update 1005 too.
            Open("1004", "LstDeliveryGroup", 3);
            Do(() => Phone.Toggle("swchDelivered"));
            Do(() => Phone.Pick("pkrRecipient", 0));
            Save();
            Assert.StartsWith("Warning ! | ", Phone.Alerts.Single());
            Assert.All(new[] { "1004", "1005" }, awb =>
            {
                Assert.Equal(5, Shipment(awb).StatusID);
                // Every shipment in the group also has its DeliveryGroupAWB flag cleared.
                Assert.False(Shipment(awb).DeliveryGroupAWB);
            });
        }

        [Fact]
        public void PartialDeliveryKeepsTheCollectedValue()
        {
            SignInAndSync();
            var shipment = Shipment("1003");
            Deliver("1003");
            // Shipment 1003 shows the collected value block, while 1001 does not, as
            // TheCollectedValueBlockNeedsAwbVsAwbOrPartialDeliveryForAll checks.
            Assert.True(Control<StackLayout>("stckCollectedValue").IsVisible);
            Do(() => Phone.Tap("btnAWBvsAWB"));
            // Tapping btnAWBvsAWB fills 300 into the entry. The test then lowers it to 200, and
            // that value is saved and sent.
            Assert.Equal("300", Control<Entry>("txtCollectdValue").Text);
            Do(() => Phone.Type("txtCollectdValue", "200"));
            Save();
            Assert.Equal(200, shipment.CollectedValue);
            Assert.Equal(200, (double)Server.Shipment("1003")["CollectedValue"]);
        }

        [Fact]
        public void TheCollectedValueBlockNeedsAwbVsAwbOrPartialDeliveryForAll()
        {
            SignInAndSync();
            Open("1001");
            Assert.False(Control<StackLayout>("stckCollectedValue").IsVisible);
        }

        [Fact]
        public void Version7NeedsThePictureAndTheOtpBeforeDelivery()
        {
            SignInAndSync("sara", "5678", "190201");
            var shipment = Shipment("2001");
            Deliver("2001");
            Page<ViewShipmentPage7>();
            Save();
            // The order of refusals shows that the picture is required first and the OTP second.
            Assert.Equal("Error ! | Camera / Gallery", Phone.Alerts.Last());

            string picture = Path.Combine(Path.GetTempPath(), "pod-test.jpg");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
            // The three-byte file is queued for the media picker, and the server must later hold
            // exactly those bytes as the POD.
            MediaPicker.QueuedPhotos.Enqueue(picture);
            Do(() => Phone.Tap("btnPODCamera"));
            Assert.True(shipment.IsSuppliedPOD);
            Save();
            Assert.Equal("Error ! | OTP", Phone.Alerts.Last());

            Do(() => Phone.Tap("btnOTP"));
            Do(() => Phone.Type("txtOTP", "1111"));
            Do(() => Phone.Tap("btnOK"));
            Page<OTPPage>();
            // The wrong OTP "1111" keeps OTPPage open and does not mark the OTP as supplied.
            // "4321" is then accepted.
            Assert.False(shipment.IsSuppliedOTP);
            Do(() => Phone.Type("txtOTP", "4321"));
            Do(() => Phone.Tap("btnOK"));
            Assert.True(shipment.IsSuppliedOTP);

            Page<ViewShipmentPage7>();
            Save();
            // A longer wait than Save's own is given before checking the picture upload and the
            // server status.
            Phone.Wait(1);
            Page<ShipmentsPage>();
            Assert.True(shipment.IsUploadedPOD);
            Assert.Equal(new byte[] { 1, 2, 3 }, Server.PODs["2001"]);
            Assert.Equal(5, (int)Server.Shipment("2001")["StatusID"]);
        }

        [Fact]
        public void Version7ShowsOnlyTheButtonsTheShipmentRequires()
        {
            SignInAndSync("sara", "5678", "190201");
            Deliver("2003");
            Assert.True(Control<Button>("btnPODGallery").IsVisible);
            // Shipment 2003 shows the gallery button but not the OTP button.
            Assert.False(Control<Button>("btnOTP").IsVisible);
        }

        [Fact]
        public void AProcessedShipmentShowsItsSavedData()
        {
            SignInAndSync();
            StopServer();
            // Recipient index 1 is shown as "Relative" on the processed page and needs the name
            // and ID typed next.
            Deliver("1002", 1);
            Do(() => Phone.Type("txtRecipient", "Aunt Samia"));
            Do(() => Phone.Type("txtIDNO", "29001011234567"));
            Save();
            Do(() => Phone.Back());
            Do(() => Phone.Tap("btnProcessedShipments"));
            // After one save, the processed delivered list holds a single ShipmentData row.
            Assert.Single(Control<ListView>("LstDelivered").ItemsSource.Cast<ShipmentData>());
            Do(() => Phone.Select("LstDelivered", 0));
            Page<ViewProcessedShipmentPage>();
            Assert.Equal("Relative", Control<Entry>("txtRecipientType").Text);
            Assert.Equal("Aunt Samia", Control<Entry>("txtRecipient").Text);
            Assert.Equal("29001011234567", Control<Entry>("txtIDNO").Text);
            // The collected value for 1002 is shown as "0". The ID block is visible and the
            // not-delivered block hidden.
            Assert.Equal("0", Control<Entry>("txtCollectdValue").Text);
            Assert.True(Control<StackLayout>("stckIDNO").IsVisible);
            Assert.False(Control<StackLayout>("stckNotDelivered").IsVisible);
        }
    }
}
