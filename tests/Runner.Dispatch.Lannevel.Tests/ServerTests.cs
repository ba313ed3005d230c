/*
 * Calls Main's routines directly, without pages. It checks their boolean results, Main's in-memory
 * lists, the local database tables and what the server recorded. Each test starts the server and
 * the app, downloads the clients list, takes a company from it and logs in, mostly through
 * SignInAs, before fetching or sending runner data. Run is given each routine's task and yields
 * its boolean result.
 */
using System.Linq;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.ViewModels;
using Xunit;

namespace Runner.Dispatch.Lannevel.Tests
{
    /// <summary>The app's own routines in Main against the dispatch server stand-in.</summary>
    public class ServerTests : AppTest
    {
        /// <summary>
        /// The order matters. The clients list must be downloaded before a company can be taken
        /// from it, and Login uses Main.currentCompany.
        /// </summary>
        void SignInAs(int clientID, string user, string password)
        {
            StartServer();
            StartApp();
            Assert.True(Run(Main.GetClientsList(ServerUrl + "clients.json")));
            Main.currentCompany = Main.clients.ClientsList.Single(c => c.ClientID == clientID);
            Assert.True(Run(Main.Login(user, password)));
        }

        [Fact]
        public void ClientsListIsDownloaded()
        {
            StartServer();
            StartApp();
            Assert.True(Run(Main.GetClientsList(ServerUrl + "clients.json")));
            // The list holds two companies, with API versions 6 and 7 in that order.
            Assert.Equal(new[] { 6, 7 }, Main.clients.ClientsList.Select(c => c.ApiVersion));
            // Appending the same path to both sides amounts to checking that the first company's
            // BaseUrl equals ServerUrl.
            Assert.Equal(ServerUrl + "api/Free/v4/GetFreeInfo", Main.clients.ClientsList[0].BaseUrl + "api/Free/v4/GetFreeInfo");
        }

        [Theory]
        [InlineData(190101, "ahmed", "1234", 11)]
        [InlineData(190201, "sara", "5678", 21)]
        public void SignInByTheCompanysApiVersionStoresTheSession(int clientID, string user, string password, int runnerID)
        {
            SignInAs(clientID, user, password);
            // Login stores one Session row, whose RunnerID depends on the user: 11 or 21.
            Assert.Equal(runnerID, Main.DB.Table<Session>().Single().RunnerID);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            StartServer();
            StartApp();
            // The download result is not asserted here; only the refused login is.
            Run(Main.GetClientsList(ServerUrl + "clients.json"));
            Main.currentCompany = Main.clients.ClientsList[0];
            Assert.False(Run(Main.Login("ahmed", "wrong")));
        }

        [Fact]
        public void RunnerDataFillsTheListsAndTheStore()
        {
            SignInAs(190101, "ahmed", "1234");
            Assert.True(Run(Main.GetRunnerData()));
            // Shipments are expected in AWB order 1001 to 1005, with all five also stored in the
            // database.
            Assert.Equal(new[] { "1001", "1002", "1003", "1004", "1005" }, Main.shipments.Select(s => s.AWB));
            Assert.Equal(5, Main.DB.Table<Shipment>().Count());
            Assert.Equal(2, Main.DB.Table<Pickup>().Count());
            Assert.Equal(5, Main.settings.Count);
            Assert.Equal("Ahmed Kamal", Main.runnerInfo.RunnerName);
        }

        [Fact]
        public void SyncSendsUpdatesAndLeavesTheAcknowledgedOnesOut()
        {
            SignInAs(190101, "ahmed", "1234");
            Run(Main.GetRunnerData());
            var shipment = Main.shipments.Single(s => s.AWB == "1001");
            // Marks 1001 delivered with status 5 and pickup 501 as updated. It also queues one
            // call log and one location track, all of which UpdateRunnerData should send.
            shipment.Delivered = true;
            shipment.StatusID = 5;
            Main.pickups.Single(p => p.PickupID == 501).Updated = true;
            Main.DB.Insert(new CommLog { Serial = 7, AWB = "1001", CommTypeID = 1, PhoneNumber = "01011112222" });
            Main.DB.Insert(new LocationTrack { Serial = 8, Latitude = 30, Longitude = 31 });

            Assert.True(Run(Main.UpdateRunnerData()));
            // Fetching again after the update shows that the server acknowledged the sent items.
            // They drop out of the lists, and both log tables end empty.
            Assert.True(Run(Main.GetRunnerData()));

            Assert.DoesNotContain(Main.shipments, s => s.AWB == "1001");
            Assert.DoesNotContain(Main.pickups, p => p.PickupID == 501);
            Assert.Empty(Main.DB.Table<CommLog>());
            Assert.Empty(Main.DB.Table<LocationTrack>());
            // The server holds status 5 for 1001 and exactly one call log and one location track.
            Assert.Equal(5, (int)Server.Shipment("1001")["StatusID"]);
            Assert.Single(Server.CommLogs);
            Assert.Single(Server.LocationTracks);
            Assert.Equal(1, Main.runnerInfo.DeliveredCount);
            Assert.Equal(150, Main.runnerInfo.CollectdValue);
        }

        [Fact]
        public void AShipmentThatIsNotTheRunnersIsNotTaken()
        {
            SignInAs(190101, "ahmed", "1234");
            Run(Main.GetRunnerData());
            // 1101 is added only to the local list, not taken from the runner's data.
            Main.shipments.Add(new Shipment { AWB = "1101", Delivered = true, StatusID = 5 });
            Assert.True(Run(Main.UpdateRunnerData()));
            Assert.Contains(Main.shipments, s => s.AWB == "1101");
            // The update still returns true and the local row stays, but the server keeps status 4
            // for 1101.
            Assert.Equal(4, (int)Server.Shipment("1101")["StatusID"]);
        }

        [Fact]
        public void AStaleTokenSignsInAgainAndRetries()
        {
            SignInAs(190101, "ahmed", "1234");
            Run(Main.GetRunnerData());
            Main.shipments.Single(s => s.AWB == "1002").NotDelivered = true;
            Main.shipments.Single(s => s.AWB == "1002").StatusID = 6;
            // The token is replaced by "stale". The update must still succeed and leave a
            // different token, which the test name reads as signing in again and retrying.
            Main.session.AccessToken = "stale";

            Assert.True(Run(Main.UpdateRunnerData()));
            Assert.Equal(6, (int)Server.Shipment("1002")["StatusID"]);
            Assert.NotEqual("stale", Main.session.AccessToken);
        }

        [Fact]
        public void LogoutClearsTheLocalStore()
        {
            SignInAs(190101, "ahmed", "1234");
            Run(Main.GetRunnerData());
            // Logout returns true and clears the session in memory and the Session, Shipment and
            // Pickup tables.
            Assert.True(Run(Main.Logout()));
            Assert.Null(Main.session);
            Assert.Empty(Main.DB.Table<Session>());
            Assert.Empty(Main.DB.Table<Shipment>());
            Assert.Empty(Main.DB.Table<Pickup>());
        }
    }
}
