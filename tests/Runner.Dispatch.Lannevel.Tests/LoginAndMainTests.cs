/*
 * Drives the app through its login and main pages by typing, tapping, picking and toggling named
 * controls. It then checks the page on top, control values, recorded alerts, local database
 * tables, preferences and what the server recorded. Most tests start with SignIn or SignInAndSync.
 * Some call Phone.Sleep and StartApp to check what survives a restart. A few set Main's fields
 * directly and read derived values or call a routine without any page. Alerts are compared as
 * "title | message" strings.
 */
using System.Linq;
using EntryValidator.Behaviors;
using Plugin.Geolocator;
using Runner.Dispatch.Lannevel.Pages;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Runner.Dispatch.Lannevel.Tests
{
    public class LoginAndMainTests : AppTest
    {
        [Fact]
        public void SignInOpensTheMainPageWithTheCompanyLogo()
        {
            // The expected title joins the company name, the number 11 and the user name with
            // dashes. ServerTests expects runner 11 for this user.
            SignIn("ahmed", "1234", "190101");
            Page<MainPage>();
            Assert.Equal("Nile Couriers-11-ahmed", Control<Label>("lblTitle").Text);
            // Exactly one Client row must be stored after sign-in, and it holds the entered code.
            Assert.Equal(190101, Main.DB.Table<Client>().Single().ClientID);
            Assert.True(System.IO.File.Exists(Main.imgLogoFile));
            // The branch marker is read from Main.companyFreeInfo, so that object must already be
            // filled when the main page is shown.
            Assert.Equal(30.0444, Main.companyFreeInfo.BranchMarker.Latitude);
        }

        [Theory]
        [InlineData("ahmed", "1234", "190101")]
        [InlineData("sara", "5678", "190201")]
        public void TheTokenAndPasswordStayOutOfTheDatabaseAndARestartStillSyncs(string user, string password, string code)
        {
            SignIn(user, password, code);
            // Neither secret is a column of the Session table. The rest of the test expects a sync
            // to succeed after a restart anyway.
            Assert.DoesNotContain(Main.DB.GetTableInfo("Session"), column => column.Name == "Password" || column.Name == "AccessToken");
            Phone.Sleep();
            StartApp();
            Page<MainPage>();
            // Last is used because a sync first raises a confirmation alert before its result
            // alert, as ASyncThatFailsSaysSo shows.
            Do(() => Phone.Tap("btnSync"));
            Assert.Equal("Successful | Sync Successful", Phone.Alerts.Last());
        }

        [Fact]
        public void AFailedSignInShowsTheInvalidLoginAlert()
        {
            SignIn("ahmed", "wrong", "190101");
            Page<LoginPage>();
            // Single requires that a failed sign-in raises exactly one alert.
            Assert.Equal("Error ! | Invalid Username, password or client code!", Phone.Alerts.Single());
        }

        [Fact]
        public void AnEmptyClientCodeShowsSelectCompany()
        {
            // An empty code gives the same "Select Company" message that an unknown code gives in
            // the next test.
            SignIn("ahmed", "1234", "");
            Page<LoginPage>();
            Assert.Equal("Error ! | Select Company", Phone.Alerts.Single());
        }

        [Fact]
        public void AnUnknownClientCodeShowsSelectCompany()
        {
            StartServer();
            StartApp();
            Do(() => Phone.Type("UserName", "ahmed"));
            Do(() => Phone.Type("Password", "1234"));
            Do(() => Phone.Type("txtClientCode", "777"));
            // Pressing enter in the Password entry submits the form without tapping the submit
            // button.
            Do(() => Phone.Enter("Password"));
            Page<LoginPage>();
            // Only the message part is checked; the alert title is left open.
            Assert.EndsWith("| Select Company", Phone.Alerts.Single());
        }

        [Fact]
        public void TheValidatorsMarkEmptyFieldsAndANonNumericCode()
        {
            StartServer();
            StartApp();
            // UserName is left empty on purpose, so its validator must mark it.
            Do(() => Phone.Type("Password", "1234"));
            Do(() => Phone.Type("txtClientCode", "19x"));
            Do(() => Phone.Enter("Password"));
            Page<LoginPage>();
            // Failed validation must stop the sign-in before any session is created.
            Assert.Null(Main.session);
            Assert.Equal(EntryValidatorBehavior.InvalidColor, Control<Entry>("UserName").BackgroundColor);
            // Password has a value, so it keeps its normal color. The non-numeric "19x" code is
            // marked like the empty user name.
            Assert.NotEqual(EntryValidatorBehavior.InvalidColor, Control<Entry>("Password").BackgroundColor);
            Assert.Equal(EntryValidatorBehavior.InvalidColor, Control<Entry>("txtClientCode").BackgroundColor);
        }

        [Fact]
        public void Code190102SignsInAs190101()
        {
            SignIn("ahmed", "1234", "190102");
            Page<MainPage>();
            // The test enters 190102 and expects the current company to be 190101.
            Assert.Equal(190101, Main.currentCompany.ClientID);
        }

        [Fact]
        public void TheLanguagePickerSetsDirectionFieldAndCultureAndIsKept()
        {
            StartApp();
            // Picker index 0 is expected to switch to Arabic, and index 1 back to English.
            Do(() => Phone.Pick("pkrLang", 0));
            var page = Page<LoginPage>();
            Assert.Equal(FlowDirection.RightToLeft, page.FlowDirection);
            // Main.fldName switches between "fNameA" and "fName" along with the language.
            Assert.Equal("fNameA", Main.fldName);
            Assert.Equal("ar", Main.currentCulture.Name);
            Assert.StartsWith("الاصدار", Control<Label>("lblVersion").Text);

            Do(() => Phone.Pick("pkrLang", 1));
            Assert.Equal(FlowDirection.LeftToRight, page.FlowDirection);
            Assert.Equal("fName", Main.fldName);
            Assert.Equal("Login", Control<Button>("BtnSubmit").Text);
            // Sleeping and then restarting checks that the last picked language, English, is kept.
            Phone.Sleep();

            StartApp();
            Assert.Equal("en", Main.currentLanguage);
            Assert.Equal("English", ((Language)Control<Picker>("pkrLang").SelectedItem).LanguageName);
        }

        [Fact]
        public void TheMainPageCountsTheRunnersWork()
        {
            SignInAndSync();
            var counts = Main.activeShipments;
            // The counts are listed as pending, delivered, not delivered, delivery group and
            // pickups, and checked against the synced data.
            Assert.Equal(new[] { 3, 0, 0, 2, 2 }, new[] { counts.NoOfPending, counts.NoOfDelivered, counts.NoOfNotDelivered, counts.NoOfDeliveryGroup, counts.NoOfPickups });
            // The pending count 3 must appear as the text of some label on the top page.
            Assert.Contains(HeadlessPlatformText(), t => t == "3");
        }

        /// <summary>
        /// Collects the text of every Label under the current top page, for checks that do not
        /// depend on a control name.
        /// </summary>
        string[] HeadlessPlatformText()
            => Runner.Dispatch.Lannevel.Host.HeadlessPlatform.Descendants(Phone.TopPage).OfType<Label>().Select(l => l.Text).ToArray();

        [Theory]
        [InlineData(4, 0)]
        [InlineData(6, 130)]
        public void TheCollectedValueCountsStatuses5And16AndTheRunnersTotalFromVersion5(int apiVersion, double expected)
        {
            // These three settings are enough to compute activeShipments.CollectdValue without
            // signing in.
            Main.currentCompany = new Client { ApiVersion = apiVersion };
            Main.runnerInfo = new RunnerInfo { CollectdValue = 100 };
            Main.shipments = new System.Collections.Generic.List<Shipment>
            {
                new Shipment { StatusID = 5, CollectedValue = 20 },
                new Shipment { StatusID = 16, CollectedValue = 10 },
                new Shipment { StatusID = 6, CollectedValue = 50 },
            };
            // With version 6 the expected 130 equals the runner total of 100, plus 20 from status
            // 5 and 10 from status 16. Status 6's 50 is not counted. With version 4 the expected
            // value is 0.
            Assert.Equal(expected, Main.activeShipments.CollectdValue);
        }

        [Fact]
        public void ClosedGpsIsAlertedWhenTheCompanyRequiresIt()
        {
            SignInAndSync();
            // Geolocation is turned off before tapping the shipments button. The app must then
            // stay on the main page with the location alert.
            CrossGeolocator.Current.IsGeolocationEnabled = false;
            Do(() => Phone.Tap("btnShipments"));
            Page<MainPage>();
            Assert.StartsWith("Error ! | Sorry, Your Location is disabled.", Phone.Alerts.Single());
        }

        [Fact]
        public void ASyncThatFailsSaysSo()
        {
            SignInAndSync();
            StopServer();
            Do(() => Phone.Tap("btnSync"));
            // Exactly two alerts are expected, in order: the confirmation shown before syncing,
            // then the error.
            Assert.Equal(new[] { "Sync Confirmation | Please wait while we validate your local data", "Error ! | Sync Error" }, Phone.Alerts);
        }

        [Theory]
        [InlineData("ahmed", "1234", "190101", false)]
        [InlineData("sara", "5678", "190201", true)]
        public void TheReadyForOrdersPanelFollowsSetting7004AfterASync(string user, string password, string code, bool shown)
        {
            SignInAndSync(user, password, code);
            Assert.Equal(shown, Control<StackLayout>("stkReadyForOrdes").IsVisible);
            // The default passed to Preferences.Get is the opposite of the expected value. The
            // assertion therefore passes only if the app actually stored the value.
            Assert.Equal(shown, Preferences.Get("stkReadyForOrdesIsVisible", !shown));
        }

        [Fact]
        public void TheReadyForOrdersSwitchStartsAndStopsTrackingAndTellsTheServer()
        {
            SignInAndSync();
            Do(() => Phone.Toggle("LocationSwitch"));
            // The server records the ready-for-orders state per runner number, here 11.
            Assert.True(Server.ReadyForOrders[11]);
            Assert.True(CrossGeolocator.Current.IsListening);
            Assert.True(Preferences.Get("LocationTrackingEnabled", false));

            Do(() => Phone.Toggle("LocationSwitch"));
            Assert.False(Server.ReadyForOrders[11]);
            Assert.False(CrossGeolocator.Current.IsListening);
            // Again the default is the opposite of the expected value, so a stored false is
            // required.
            Assert.False(Preferences.Get("LocationTrackingEnabled", true));
        }

        [Fact]
        public void LogoutAsksStopsAndReturnsToLogin()
        {
            SignInAndSync();
            // The next confirmation is answered no, so the first logout tap must leave the main
            // page in place.
            Phone.AnswerNext(false);
            Do(() => Phone.Tap("btnLogout"));
            Page<MainPage>();
            Do(() => Phone.Tap("btnLogout"));
            Page<LoginPage>();
            // Only the second tap is expected to log out, clearing shipments and the session.
            Assert.Empty(Main.DB.Table<Shipment>());
            Assert.Null(Main.session);
        }

        [Theory]
        [InlineData("ahmed", "1234", "190101", 11)]
        [InlineData("sara", "5678", "190201", 21)]
        public void ThePushTokenReachesTheServer(string user, string password, string code, int runnerID)
        {
            SignIn(user, password, code);
            // The wait comes between the token update and reading Server.TokensFCM, which is keyed
            // by runner number.
            Phone.App.UpdateTokenFCM("token-1");
            Phone.Wait(0.5);
            Assert.Equal("token-1", Server.TokensFCM[runnerID]);
        }

        [Fact]
        public void ThePushTokenIsNotSentBelowVersion6()
        {
            Main.currentCompany = new Client { ApiVersion = 5 };
            // With API version 5 set, UpdateTokenFCM must report false.
            Assert.False(Run(Main.UpdateTokenFCM()));
        }
    }
}
