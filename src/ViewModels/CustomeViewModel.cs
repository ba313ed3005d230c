/*
 * Holds the sign-in view model and a JSON shape for company details. Login keeps the entered
 * UserName and Password, and OnSubmit passes them to Main.Login. Only on success does it await
 * Main's four Get…Local calls in turn, switch the application's main page, and then replace the
 * stored Client rows with Main.currentCompany. CompanyInfo is a plain data type, and every one of
 * its properties is mandatory when Newtonsoft.Json deserializes it.
 */
using System;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.Pages;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using SQLite;
using Plugin.Geolocator;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class Login : BaseViewModel
    {
        /// <summary>
        /// Invoked when the sign-in fails; the page shows its alert.
        /// </summary>
        public Action DisplayInvalidLoginPrompt;
        public string UserName { get; set;} 
        public string Password { get; set;} 
        public Login ()
        {
        }
        /// <summary>
        /// Main.GetClientDebug runs on every submit, before the credentials are checked. Nothing is
        /// caught here, so an exception from any awaited call leaves OnSubmit, and the later steps,
        /// including the page switch, do not run.
        /// </summary>
        public async Task OnSubmit()
        {
            Main.GetClientDebug();
            // Nothing below runs unless Main.Login returns true; a false result raises
            // DisplayInvalidLoginPrompt.
            if (await Main.Login(UserName,Password))
            {
                
                // The four calls are awaited one at a time in this fixed order, each finishing
                // before the next starts. All of them finish before MainPage is replaced.
                await Main.GetMatsterFilesLocal();
                await Main.GetShipmentsLocal();
                await Main.GetProcessedShipmentsLocal();
                await Main.GetPickupsLocal();
                // This swaps the whole root page, and the Client table write below happens only
                // after the swap.
                Xamarin.Forms.Application.Current.MainPage = new MainPage();
                
                // DeleteAll<Client> empties the table first, so after the Insert the table holds
                // only Main.currentCompany. If the Insert throws, the table is left empty.
                Main.DB.DeleteAll<Client>();
                Main.DB.Insert(Main.currentCompany);

            }
            else
            {
                DisplayInvalidLoginPrompt?.Invoke();
            }

        }
    }



    /// <summary>
    /// Required.Always makes Newtonsoft.Json throw a JsonSerializationException if any of these ten
    /// properties is missing or null in the input. WebSite must also be a string that converts to a
    /// Uri.
    /// </summary>
    public class CompanyInfo
    {
        /// <summary>
        /// CompanyName
        /// </summary>
        [JsonProperty("CompanyName", Required = Required.Always)]
        public string CompanyName { get; set; }
        /// <summary>
        /// CompanyDescription
        /// </summary>
        [JsonProperty("CompanyDescription", Required = Required.Always)]
        public string CompanyDescription { get; set; }
        /// <summary>
        /// Address1
        /// </summary>
        [JsonProperty("Address1", Required = Required.Always)]
        public string Address1 { get; set; }
        /// <summary>
        /// Address2
        /// </summary>
        [JsonProperty("Address2", Required = Required.Always)]
        public string Address2 { get; set; }
        /// <summary>
        /// Tel1
        /// </summary>
        [JsonProperty("Tel1", Required = Required.Always)]
        public string Tel1 { get; set; }
        /// <summary>
        /// Tel2
        /// </summary>
        [JsonProperty("Tel2", Required = Required.Always)]
        public string Tel2 { get; set; }
        /// <summary>
        /// Tel3
        /// </summary>
        [JsonProperty("Tel3", Required = Required.Always)]
        public string Tel3 { get; set; }
        /// <summary>
        /// WebSite
        /// </summary>
        [JsonProperty("WebSite", Required = Required.Always)]
        public Uri WebSite { get; set; }
        /// <summary>
        /// EmailId
        /// </summary>
        [JsonProperty("EmailId", Required = Required.Always)]
        public string EmailId { get; set; }
        /// <summary>
        /// LogoImage
        /// </summary>
        [JsonProperty("LogoImage", Required = Required.Always)]
        public string LogoImage { get; set; }
    }
}
