/*
 * Base class for the app tests. A static constructor builds the one headless phone for the whole
 * test process. The instance constructor, which xUnit runs before each test, wipes the data folder
 * and resets Main's static state, the location and messaging fakes and the queued scans and
 * photos, so no test inherits another's leftovers. Tests then start the server and app (SignIn
 * starts the server before the app), drive touches through Do and read results through Page,
 * Control, Shipment and Printed. Dispose lets pending work finish and stops the server; parallel
 * runs are off because the phone and Main's state are static.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Geolocator;
using Plugin.Messaging;
using Runner.Dispatch.Lannevel.Host;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZXing.Mobile;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Runner.Dispatch.Lannevel.Tests
{
    /// <summary>
    /// Each test starts from an empty phone (data folder, device inputs, the app's shared state)
    /// on the host's platform, with its own dispatch server stand-in on a free loopback port.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static readonly HeadlessPlatform Platform;
        WebApplication serverApp;

        static AppTest()
        {
            // The data-home variable is set before the platform is built, and its folder is named
            // by process id, so two test processes on one machine get different folders.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "dispatch-tests-" + Environment.ProcessId));
            Platform = new HeadlessPlatform();
        }

        protected HeadlessPlatform Phone => Platform;
        protected DispatchServer Server;
        protected string ServerUrl;

        protected AppTest()
        {
            // Each reset step here undoes what a previous test may have left behind; the database
            // is closed before the data folder is deleted and recreated.
            Platform.Attach();
            Platform.Alerts.Clear();
            TrackLocation.StopListening().Wait();
            Main.DB?.Close();
            if (Directory.Exists(HeadlessPlatform.DataFolder))
                Directory.Delete(HeadlessPlatform.DataFolder, true);
            Directory.CreateDirectory(HeadlessPlatform.DataFolder);
            Main.session = null;
            Main.settings = new System.Collections.Generic.List<Setting>();
            Main.shipments = new System.Collections.Generic.List<Shipment>();
            Main.pickups = new System.Collections.Generic.List<Pickup>();
            Main.processedShipments = new System.Collections.Generic.List<ShipmentData>();
            Main.runnerInfo = null;
            Main.activeShipments = new ActiveShipments();
            Main.activePickups = new ActivePickups();
            Main.activeProcessedShipments = new ActiveProcessedShipments();
            Main.TokenFCM = null;
            // Every test starts with geolocation on and not listening, and with SMS sendable in
            // the background; tests that need otherwise change these after signing in.
            CrossGeolocator.Current.IsGeolocationEnabled = true;
            CrossGeolocator.Current.StopListeningAsync().Wait();
            CrossMessaging.Current.SmsMessenger.CanSendSmsInBackground = true;
            MobileBarcodeScanner.QueuedCodes.Clear();
            MediaPicker.QueuedPhotos.Clear();
        }

        protected void StartServer()
        {
            // Port 0 lets the OS choose a free loopback port, so the real address is known only
            // after start, when it is read from the server's address feature.
            serverApp = DispatchServer.Build(new[] { "--urls", "http://127.0.0.1:0" }, out Server);
            System.Threading.Tasks.Task.Run(() => serverApp.StartAsync()).Wait();
            ServerUrl = serverApp.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/";
            // SignIn calls this before StartApp, so the clients-list URL already names this run's
            // server when the app starts.
            Environment.SetEnvironmentVariable("DISPATCH_CLIENTS_URL", ServerUrl + "clients.json");
        }

        protected void StopServer()
        {
            // Stopping clears serverApp, so a test that already called StopServer can still be
            // disposed without a second stop.
            if (serverApp != null)
                System.Threading.Tasks.Task.Run(() => serverApp.StopAsync()).Wait();
            serverApp = null;
        }

        /// <summary>Runs an app routine to its end, with the UI thread doing its work meanwhile.</summary>
        protected T Run<T>(System.Threading.Tasks.Task<T> task)
        {
            // Polls in 0.05 second steps of simulated UI work for up to 30 seconds, about 600
            // steps. GetResult then rethrows the routine's own exception, or blocks if the routine
            // still has not finished.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!task.IsCompleted && DateTime.UtcNow < deadline)
                Phone.Wait(0.05);
            return task.GetAwaiter().GetResult();
        }

        protected App StartApp() => Phone.Start();

        /// <summary>
        /// Assert.IsType needs the exact page type, so a subclass of T fails the check.
        /// </summary>
        protected T Page<T>() where T : Page => Assert.IsType<T>(Phone.TopPage);

        protected T Control<T>(string name) where T : class => Phone.Find<T>(name);

        protected void Do(Action touch)
        {
            // The touch runs on an attached platform, and RunUntilIdle afterwards lets the app
            // finish reacting before the test asserts on the screen.
            Phone.Attach();
            touch();
            Phone.RunUntilIdle();
        }

        /// <summary>Starts the app against the server and signs in through the login page.</summary>
        protected void SignIn(string user, string password, string clientCode)
        {
            StartServer();
            StartApp();
            // Picks the second entry of the language picker before the credentials are typed.
            Do(() => Phone.Pick("pkrLang", 1));
            Do(() => Phone.Type("UserName", user));
            Do(() => Phone.Type("Password", password));
            Do(() => Phone.Type("txtClientCode", clientCode));
            Do(() => Phone.Tap("BtnSubmit"));
        }

        /// <summary>Signs in and syncs from the main page, so the runner's work is on the phone.</summary>
        protected void SignInAndSync(string user = "ahmed", string password = "1234", string clientCode = "190101")
        {
            SignIn(user, password, clientCode);
            Do(() => Phone.Tap("btnSync"));
            // Alerts raised by signing in and syncing are dropped, so tests assert only on the
            // alerts of their own touches.
            Phone.Alerts.Clear();
        }

        /// <summary>What the phone prints while the touches run.</summary>
        protected string Printed(Action touches)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // The console is restored in finally, so a failing assertion inside the touches does
            // not leave later output captured.
            try { touches(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>
        /// Single fails the test when no shipment, or more than one, has that AWB.
        /// </summary>
        protected Shipment Shipment(string awb) => Main.shipments.Single(s => s.AWB == awb);

        public void Dispose()
        {
            // Pending UI work runs before the server is stopped.
            Phone.RunUntilIdle(2);
            StopServer();
        }
    }
}
