/*
 * Starts the app by restoring two persisted settings, the language and a field-name choice, from
 * Application.Current.Properties. It applies the language as the resource culture, initialises
 * shared settings, then picks the first page from the stored company and session. Start and resume
 * each stamp a numeric session time and ask for always-on location permission, and resume restarts
 * location listening first. Static helpers give other code the current main page and its
 * navigation.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Runner.Dispatch.Lannevel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            try
            {
                Shared.Main.MachineID = "";
            }
            catch (Exception ex)
            {

            }
            // A missing or empty stored language falls back to "ar", and the fallback is written
            // back so the key exists on the next launch.
            if (Application.Current.Properties.ContainsKey("currentLanguage"))
            {
                Shared.Main.currentLanguage = Application.Current.Properties["currentLanguage"].ToString();
                if (Shared.Main.currentLanguage == null || Shared.Main.currentLanguage == "")
                {
                    Shared.Main.currentLanguage = "ar";
                    Application.Current.Properties["currentLanguage"] = Shared.Main.currentLanguage;
                }
            }
            else
            {
                Shared.Main.currentLanguage = "ar";
                Application.Current.Properties["currentLanguage"] = Shared.Main.currentLanguage;
            }
            // Same fallback pattern as the language: a missing or empty value becomes "fNameA" and
            // is stored.
            if (Application.Current.Properties.ContainsKey("fldName"))
            {
                Shared.Main.fldName = Application.Current.Properties["fldName"].ToString();
                if (Shared.Main.fldName == null || Shared.Main.fldName == "")
                {
                    Shared.Main.fldName = "fNameA";
                    Application.Current.Properties["fldName"] = Shared.Main.fldName;
                }
            }
            else
            {
                Shared.Main.fldName = "fNameA";
                Application.Current.Properties["fldName"] = Shared.Main.fldName;
            }
            // The culture is assigned to AppResources before InitializeComponent and before any
            // page is created, so resource strings looked up after this use that language.
            Shared.Main.currentCulture = new System.Globalization.CultureInfo(Shared.Main.currentLanguage);
            Runner.Dispatch.Lannevel.Resources.AppResources.Culture = Shared.Main.currentCulture;
            Shared.Main.InitializeSettings();
            InitializeComponent();

            // Login is shown unless the stored company has a positive ClientID and a non-empty
            // CompanyName and a session exists; a valid company without a session also ends at
            // login.
            if (Shared.Main.currentCompany == null || Shared.Main.currentCompany.ClientID <= 0 || Shared.Main.currentCompany.CompanyName == "")
            {
                MainPage = new Pages.LoginPage();
            }
            else if (Shared.Main.session != null)
            {
                MainPage = new Pages.MainPage();

            }
            else
            {
                MainPage = new Pages.LoginPage();
            }
            
        }

        
        public void UpdateTokenFCM(string tokenFCM)
        {
            Shared.Main.TokenFCM=tokenFCM;
        }
       

        public static Xamarin.Forms.Page GetCurrentPage()
        {
            return Xamarin.Forms.Application.Current.MainPage;
        }

        /// <summary>
        /// Reads Navigation from whichever page is MainPage at call time, so it follows the page
        /// the constructor chose.
        /// </summary>
        public static Xamarin.Forms.INavigation Navigation()
        {
            return Xamarin.Forms.Application.Current.MainPage.Navigation;
        }


        protected override async void OnStart()
        {
            // Handle when your app starts
            try
            {                
                // The digits run from year down to second, so a larger number is a later time; a
                // time of 14:05:09 ends the value in 140509.
                Shared.Main.SessionTime = Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmss"));
                await RequestPermissionsAsync();
            }
            catch (Exception e)
            {

            }              
        }

        protected override void OnSleep()
        {
        }

        protected override async void OnResume()
        {
            try
            {
                Shared.Main.SessionTime = Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmss"));
                // Listening restarts before permissions are checked; both share one try block, so
                // an exception here skips the permission request.
                await Shared.TrackLocation.StartListening();
                await RequestPermissionsAsync();
            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Asks for LocationAlways only when the current status is anything other than Granted, so
        /// a user who already granted it sees no prompt.
        /// </summary>
        public async Task RequestPermissionsAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationAlways>();
            }
                 
        }
    }
}
