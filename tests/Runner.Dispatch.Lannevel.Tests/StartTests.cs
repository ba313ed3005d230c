/*
 * Checks which page the app opens at startup, depending on a session stored in its SQLite file.
 * Each test either seeds that file or leaves it empty, then calls StartApp and checks the page
 * shown.
 */
using System;
using System.IO;
using Runner.Dispatch.Lannevel.Host;
using Runner.Dispatch.Lannevel.Pages;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.ViewModels;
using SQLite;
using Xunit;

namespace Runner.Dispatch.Lannevel.Tests
{
    public class StartTests : AppTest
    {
        /// <summary>
        /// Writes straight to the app's database file before startup, so it must be called before
        /// StartApp.
        /// </summary>
        static void StoreSession(double hoursAgo)
        {
            using var db = new SQLiteConnection(Path.Combine(HeadlessPlatform.DataFolder, "DispatchRunner.db"));
            db.CreateTable<Session>();
            db.CreateTable<Client>();
            db.Insert(new Session { SessionID = 1, RunnerID = 11, Username = "ahmed", AccessToken = "t", LastActionTime = DateTime.Now.AddHours(-hoursAgo) });
            db.Insert(new Client { ClientID = 190101, CompanyName = "Nile Couriers", ApiVersion = 6, APIHost = "http://127.0.0.1:1/" });
        }

        [Fact]
        public void EmptyStoreOpensLoginPage()
        {
            StartApp();
            Page<LoginPage>();
        }

        [Fact]
        public void SessionYoungerThanADayOpensMainPage()
        {
            StoreSession(1);
            StartApp();
            Page<MainPage>();
            // The expected title is the company name, runner ID and username joined by hyphens.
            Assert.Equal("Nile Couriers-11-ahmed", Control<Xamarin.Forms.Label>("lblTitle").Text);
        }

        [Fact]
        public void OlderSessionIsClearedAndLoginPageOpens()
        {
            // 25 hours ago is older than one day, unlike the 1 hour used above.
            StoreSession(25);
            StartApp();
            Page<LoginPage>();
            // Reads through the app's own connection to confirm the stale session row was deleted.
            Assert.Empty(Main.DB.Table<Session>());
        }
    }
}
