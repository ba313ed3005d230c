/*
 * Runs the login screen: the user picks a UI language, the app downloads the client list, the
 * typed client code is matched to a client record, and the credentials go to the Login view model.
 * The constructor binds the view model, fills the language picker, defaults the language to
 * English and starts the client-list download without waiting for it. The Password entry's
 * Completed event and the submit button both pass through ValidateForm before vm.OnSubmit runs.
 * Shared state lives in Main (currentCompany, currentLanguage, fldName, imgLogoFile, clients), and
 * several methods here both read and overwrite it. Switching to another client replaces the stored
 * Client row and fetches that client's logo, which ShowLogo then displays.
 */
using EntryValidator.Behaviors;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Runner.Dispatch.Lannevel.Resources;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set true for the length of the constructor, and reassigned by
        /// PkrLang_SelectedIndexChanged according to whether the picker has a selection.
        /// </summary>
        bool bStartLoad = false;

        private Login vm = new Login();

        public LoginPage()
        {
            bStartLoad = true;
            // The binding context is set before InitializeComponent, so controls built from XAML
            // bind to vm as soon as they are created.
            BindingContext = vm;

            // The view model raises this event for a rejected login, and the page answers with a
            // localized error alert.
            vm.DisplayInvalidLoginPrompt += () => DisplayAlert(AppResources.General_Error, AppResources.General_InvalidLogin, AppResources.General_OK);

            InitializeComponent();
            Appearing += EventPage_OnAppearing;
            
            List<Language> langLst = new List<Language>();
            langLst.Add(new Language { LanguageID = "ar", LanguageName = "اللغة العربية" });
            langLst.Add(new Language { LanguageID = "en", LanguageName = "English" });
            langLst.Add(new Language { LanguageID = "ur", LanguageName = "Urdu" });
            pkrLang.ItemsSource = langLst;
            pkrLang.ItemDisplayBinding = new Binding("LanguageName");

            // With no language stored yet, the app uses English with field name "fName". Both
            // values are saved under the same Properties keys that PkrLang_SelectedIndexChanged
            // writes.
            if (Main.currentLanguage == null || Main.currentLanguage == "")
            {
                Main.currentLanguage = "en";

                Main.fldName = "fName";

                Application.Current.Properties["currentLanguage"] = Main.currentLanguage;
                Application.Current.Properties["fldName"] = Main.fldName;

            }

            // Selecting the item raises SelectedIndexChanged, so the picker handler applies the
            // layout direction, version label and culture. If the language ID matches none of the
            // three entries, Find returns null and nothing is selected.
            pkrLang.SelectedItem = langLst.Find(lng => lng.LanguageID == Main.currentLanguage);

            // FillClientList is async void and is not awaited, so the constructor carries on while
            // the download runs.
            FillClientList();

            UserName.Completed += (sender, e) => Password.Focus();
            // The Enter key on the password field submits only a valid form. BtnSubmit_Clicked
            // then validates a second time on its own path.
            Password.Completed += (sender,e) =>
            {
                if (!ValidateForm())
                    return ;

                BtnSubmit_Clicked(null, null);
            };

            bStartLoad = false;
            ShowLogo();
        }

        async void ShowLogo()
        {
            try
            {
                if (Main.currentCompany == null)
                    return;

                // The built-in logo and the client logo are exclusive: exactly one is visible,
                // depending on the company's ShowLogo flag.
                imgLogo.IsVisible = !(Main.currentCompany.ShowLogo);
                imgClientLogo.IsVisible = (Main.currentCompany.ShowLogo);

                if (Main.currentCompany.ShowLogo)
                {
                    imgClientLogo.Source = ImageSource.FromFile(Main.imgLogoFile);
                }
            }
            catch (Exception ex)
            {

            }
        }

        private async void FillClientList()
        {
            try
            {
                string[] ClientsURL = {     "https://clients.example/ClientsJSON/Clients.json",
                                            "https://dispatch.example/assets/jsn/clients.json",
                                            "https://a1.dispatch.example/repo/assets/jsn/clients.json"
                                      };
                // DISPATCH_CLIENTS_URL, when set, points the list at another address instead.
                string clientsUrl = Environment.GetEnvironmentVariable("DISPATCH_CLIENTS_URL");
                if (!string.IsNullOrEmpty(clientsUrl))
                    ClientsURL = new[] { clientsUrl };

                bool success = false;
                int urlIndex = 0;

                // Each list URL is tried in order until one download succeeds or none is left.
                while (success == false && urlIndex < ClientsURL.Length)
                {
                    // A false result moves on to the next address. For example, if the first
                    // download fails and the second succeeds, urlIndex ends at 2 and the third
                    // address is never tried.
                    success = await Main.GetClientsList(ClientsURL[urlIndex]);
                    urlIndex++;
                }

                    if (success == true)
                {
                    txtClientCode.Text = Main.currentCompany.ClientID.ToString();

                    // Client code 190102 is shown as 190101. BtnSubmit_Clicked and ValidateForm
                    // apply the same mapping.
                    if (txtClientCode.Text == "190102") //special case client code
                    {
                        txtClientCode.Text = "190101";
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void EventPage_OnAppearing(object sender, EventArgs e)
        {
            try
            {
                // The logo is reloaded from its file on every appearance, so a file written by
                // StringToImage after the page was built still shows.
                imgClientLogo.Source = ImageSource.FromFile(Main.imgLogoFile);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Decodes base64 text and writes the bytes to Main.imgLogoFile. FileMode.Create replaces
        /// any earlier logo. Text that is not valid base64 throws FormatException, which ends up in
        /// GetClientLogo's catch.
        /// </summary>
        private async Task<Boolean> StringToImage(string imageString)
        {
            byte[] imageBytes = System.Convert.FromBase64String(imageString);

            using (FileStream st = new FileStream(Main.imgLogoFile, FileMode.Create, FileAccess.Write))
            {
                await st.WriteAsync(imageBytes);
            }

            return true;
        }

        private async void GetClientLogo()
        {
            try
            {
                // Only companies with ApiVersion 4 or higher get a logo fetched.
                if (Main.currentCompany.ApiVersion < 4)
                    return;

                await Main.GetCompanyFreeInfo();
                await StringToImage(Main.companyFreeInfo.CompanyInfo.LogoImage);

                ShowLogo();
            }
            catch (Exception ex)
            {

            }
        }

        private async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            if (txtClientCode.Text == "190102") //special case client code
            {
                txtClientCode.Text = "190101";
            }

            // An empty or non-numeric code goes no further than ValidateForm, whose checks show
            // Login_SelectCompany or mark the code.
            if (!int.TryParse(txtClientCode.Text, out int clientID))
            {
                ValidateForm();
                return;
            }

            // A code that is numeric but not in the list ends the submit here, with no alert.
            var client = Main.clients.ClientsList.Find(x => x.ClientID == clientID);
            if (client == null) 
                return ;

            if (Main.currentCompany == null)
            {
                Main.currentCompany = client;
            }

            // On a client change, the Client table is cleared and refilled with the one chosen
            // client. GetClientLogo is not awaited, so the login continues while the logo loads.
            if (Main.currentCompany.ClientID != client.ClientID)
            {
                Main.currentCompany = client;

                Main.DB.DeleteAll<Client>();
                Main.DB.Insert(Main.currentCompany);
                GetClientLogo();
            }

            
            try
            {
                if (!ValidateForm())
                {
                    return; 
                }

                // This is reached only after ValidateForm passes, and ValidateForm has just set
                // Main.currentCompany again.
                await vm.OnSubmit();
            }
            catch (Exception ex)
            {
                Main.AddLog(LogType.Error, ex.Message);
            }
        }

        private Boolean ValidateForm()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtClientCode.Text))
                {
                    DisplayAlert(AppResources.General_Error, AppResources.Login_SelectCompany, AppResources.General_OK);
                    txtClientCode.Focus();
                    return false;
                }

                // The non-short-circuit | makes all three validators run, so every invalid entry
                // gets marked even when the first one has already failed.
                if (VldtrUsername.Validate() == false | VldtrPassword.Validate() == false | VldtrClientCode.Validate() == false)
                {
                    return false;
                }

                if (txtClientCode.Text == "190102") //special case client code
                {
                    txtClientCode.Text = "190101";
                }

                // Convert.ToInt32 throws on non-numeric text. The catch below logs it and returns
                // false.
                int clientID = Convert.ToInt32(txtClientCode.Text);
                var client = Main.clients.ClientsList.Find(x => x.ClientID == clientID);
                if (client == null)
                {
                    DisplayAlert(AppResources.General_Error, AppResources.Login_SelectCompany, AppResources.General_OK);
                    return false;
                }

                Main.currentCompany = client;
                return true;
            }
            catch (Exception ex)
            {
                Main.AddLog(LogType.Error, ex.Message);
                return false;
            }
        }

        private void PkrLang_SelectedIndexChanged(object sender, EventArgs e)
        {

            try
            {
                // An index below zero means nothing is selected, and the handler stops without
                // changing the language.
                if ((bStartLoad = (pkrLang.SelectedIndex < 0)))
                    return;

                Main.currentLanguage = ((Language)pkrLang.SelectedItem).LanguageID;
                // Arabic switches to the "fNameA" field and a right-to-left layout. Every other
                // language uses "fName" and left-to-right.
                if (Main.currentLanguage == "ar")
                {
                    Main.fldName = "fNameA";
                    FlowDirection = FlowDirection.RightToLeft;
                    lblVersion.Text = "الاصدار " + VersionTracking.CurrentVersion;
                }
                else
                {
                    Main.fldName = "fName";
                    FlowDirection = FlowDirection.LeftToRight;
                    lblVersion.Text = "Version " + VersionTracking.CurrentVersion;
                }

                Application.Current.Properties["currentLanguage"] = Main.currentLanguage;
                Application.Current.Properties["fldName"] = Main.fldName;

                ApplyNewCulure();
            }
            catch (Exception ex)
            {

            }
        }

        private void ApplyNewCulure()
        {
            try
            {
                // An unknown language ID makes the CultureInfo constructor throw, which leaves the
                // current texts unchanged. The four texts below are set again by hand so the
                // existing controls pick up the new culture's resources.
                Main.currentCulture = new System.Globalization.CultureInfo(Main.currentLanguage);
                AppResources.Culture = Main.currentCulture;

                BtnSubmit.Text = AppResources.Login_BtnSubmit;
                UserName.Placeholder = AppResources.Login_Username;
                Password.Placeholder = AppResources.Login_Password;
                txtClientCode.Placeholder = AppResources.Login_ClientCode;
            }
            catch(Exception ex)
            {

            }
        }
    }
}
