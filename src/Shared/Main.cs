/*
 * Holds the app's shared state in static members, plus the routines that fill it. That state is a
 * local SQLite store, in-memory lists of statuses, reasons, settings, shipments and pickups, and
 * the current session and company. InitializeSettings opens the store and creates the tables. If a
 * session younger than 24 hours is found, it reloads that session and its cached lists, then
 * starts location tracking. Server calls go through CallAPI, CallFreeAPI or CallFormDataAPI, which
 * attach AccessToken, MachineID, CompanyID and TokenFCM headers and give back the body text on 200
 * OK and null otherwise. Public wrappers such as Login or UpdateRunnerData pick a V6 or V7 routine
 * by currentCompany.ApiVersion. Those routines replace lists and tables from the reply, and
 * several of them sign in again with the stored credentials and retry once when the reply is null.
 */
using Plugin.Geolocator.Abstractions;
using Runner.Dispatch.Lannevel.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

using SQLite;
using Runner.Dispatch.Lannevel.Resources;
using System.Text;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json;
using Runner.Dispatch.Lannevel.Pages;
using Plugin.Messaging;
using System.Linq;
using Plugin.Geolocator;
using System.Reflection;

namespace Runner.Dispatch.Lannevel.Shared
{
    /// <summary>
    /// Every member is static, so the session, company and lists below are a single copy shared by
    /// every caller in the app. Loaders and sync routines mostly swap whole lists rather than edit
    /// them. The exception is the runner-data sync, which removes confirmed items one by one.
    /// </summary>
    public static class Main
    {
        public static System.Globalization.CultureInfo currentCulture;
        /// <summary>
        /// Backing field for TokenFCM, kept separate so that assigning the property can trigger a
        /// token upload.
        /// </summary>
        private static string tokenFCM;

        /// <summary>
        /// The signed-in runner's session. While it is null, the request helpers send an empty
        /// AccessToken header and the token-upload routines stop before calling out. Routines that
        /// read RunnerID directly throw instead.
        /// </summary>
        public static Session session { get; set; }
        public static RunnerInfo runnerInfo { get; set; }
        public static Clients clients { get; set; }
        public static List<DeliveryStatus> deliveryStatuses { get; set; }
        public static List<Recipient> recipients { get; set; }
        public static List<Reason> reasons { get; set; }
        public static List<Link> links { get; set; }
        public static List<Setting> settings { get; set; }
        public static List<Shipment> shipments { get; set; }
        /// <summary>
        /// Loaded from the ShipmentData table, which is separate from the Shipment table that backs
        /// shipments.
        /// </summary>
        public static List<ShipmentData> processedShipments { get; set; }
        public static List<PickupStatus> pickupStatuses { get; set; }
        public static List<SMSTemplate> SMSTemplates { get; set; }
        public static string MapApiKey { get; set; }
        public static string LocalDbPath { get; set; }
        /// <summary>
        /// Opened once in InitializeSettings, and every table helper below assumes it is set. If
        /// ClearDatabase runs before that, each DeleteAll throws into its own empty catch and
        /// nothing is removed.
        /// </summary>
        public static SQLiteConnection DB { get; set; }
        public static List<Pickup> pickups { get; set; }
        /// <summary>
        /// Sent as the MachineID header by all three header-adding request helpers; it is not
        /// assigned in this file.
        /// </summary>
        public static string MachineID { get; set; }
        public static string TokenFCM
        {
            get
            {
                return tokenFCM;
            }
            // Any value other than the empty string, null included, starts UpdateTokenFCM without
            // awaiting it, so the setter returns before any request ends. With null, the versioned
            // routines return false before calling out. With an ApiVersion other than 6 or 7,
            // nothing is sent.
            set
            {
                tokenFCM = value;
                if (tokenFCM != "")
                {
                    UpdateTokenFCM();
                }
            }
        }

        public static string fldName = "";
        public static string ResourceId = "Runner.Dispatch.Lannevel.Resources.AppResources";
        public static ActiveShipments activeShipments = new ActiveShipments();
        public static ActiveProcessedShipments activeProcessedShipments = new ActiveProcessedShipments();
        public static ActivePickups activePickups = new ActivePickups();

        /// <summary>
        /// Reads the localized resource at call time, so the text follows the resource culture in
        /// effect when it is asked for.
        /// </summary>
        public static string GetReadyForOrdersMessage()
        {
            return AppResources.MainPage_ReadyForOrders;
        }

        /// <summary>
        /// Both sides are lowered before comparing, so "AR" or "Ar" also gives RightToLeft.
        /// currentLanguage starts as "", which gives MatchParent. The catch covers currentLanguage
        /// being set to null, where ToLower throws.
        /// </summary>
        public static FlowDirection GetFlowDirection()
        {
            try
            {
                if (currentLanguage.ToLower() == "ar".ToLower())
                {
                    return FlowDirection.RightToLeft;
                }
                return FlowDirection.MatchParent;
            }
            catch (Exception)
            {
                return FlowDirection.MatchParent;
            }
        }

        //MARK: - handeling local stored data   
        public static void ClearDatabase()
        {
            // The in-memory session, pickups, shipments, processedShipments and runnerInfo are
            // nulled first; after that, reading them without a reload throws. Each table is then
            // emptied inside its own try, so a failure on one, such as a table never created, does
            // not stop the others. The SMSTemplate, CommLog, LocationTrack, Client and CompanyInfo
            // tables are not emptied, so the chosen company is still found by GetClientDataLocal
            // on the next start.
            try
            {
                session = null;
                pickups = null;
                shipments = null;
                processedShipments = null;
                runnerInfo = null;

                try { DB.DeleteAll<Session>(); } catch (Exception) { }
                try { DB.DeleteAll<ActivePickups>(); } catch (Exception) { }
                try { DB.DeleteAll<ActiveShipments>(); } catch (Exception) { }
                try { DB.DeleteAll<DeliveryStatus>(); } catch (Exception) { }
                try { DB.DeleteAll<Login>(); } catch (Exception) { }
                try { DB.DeleteAll<Pickup>(); } catch (Exception) { }
                try { DB.DeleteAll<PickupStatus>(); } catch (Exception) { }
                try { DB.DeleteAll<Reason>(); } catch (Exception) { }
                try { DB.DeleteAll<Link>(); } catch (Exception) { }
                try { DB.DeleteAll<Setting>(); } catch (Exception) { }
                try { DB.DeleteAll<Recipient>(); } catch (Exception) { }
                try { DB.DeleteAll<RunnerInfo>(); } catch (Exception) { }
                try { DB.DeleteAll<Shipment>(); } catch (Exception) { }
                try { DB.DeleteAll<ShipmentData>(); } catch (Exception) { }
                // Drops the stored AccessToken and Password, so a later InitializeSettings reads
                // them back as null.
                try { SecureStorage.RemoveAll(); } catch (Exception) { }

            }
            catch (Exception)
            {

            }
        }

        //MARK: Start up routines
        public static bool InitializeSettings()
        {
            // Returns true when startup finished, whether or not a session was restored. It
            // returns false when an expired session was wiped or a step threw. Steps must run in
            // this order: the connection and tables must exist before the session query, and the
            // cached lists are loaded only when a session was found.
            try
            {
                MapApiKey = "YOUR_MAPS_API_KEY";
                // The database file sits in the app's local data folder, the same folder
                // imgLogoFile points into.
                LocalDbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DispatchRunner.db");

                DB = new SQLite.SQLiteConnection(LocalDbPath);
                // Tables are created before the first query, so on a fresh install
                // Table<Session>() finds an empty table instead of a missing one.
                CreateLocalDB();


                // Load session...
                session = DB.Table<Session>().FirstOrDefault();

                if (session != null)
                {
                    // LastActionTime is refreshed after every CallAPI request, so this measures
                    // time since the last server call. For example, a last call at 08:00 yesterday
                    // and a start at 09:00 today is 25 hours: everything is cleared and false is
                    // returned, while 23 hours keeps the session. Both sides use local
                    // DateTime.Now.
                    if ((DateTime.Now - session.LastActionTime).TotalHours > 24)
                    {
                        ClearDatabase();
                        session = null;
                        return false;
                    }
                    // The token and password are read back from SecureStorage and overwrite
                    // whatever the Session row held. .Result blocks until each read ends, and
                    // after ClearDatabase both come back null.
                    session.AccessToken = SecureStorage.GetAsync("AccessToken").Result;
                    session.Password = SecureStorage.GetAsync("Password").Result;


                    // None of these loaders contains an await, so each runs to completion before
                    // the next line even though its task is not awaited. Their true/false results
                    // are ignored here; a failed loader leaves its list empty.
                    GetDeliveryStatusesLocal();
                    GetReasonsLocal();
                    GetLinksLocal();
                    GetSettingsLocal();
                    GetRecipientsLocal();
                    GetRunnerInfoLocal();
                    GetShipmentsLocal();
                    GetProcessedShipmentsLocal();
                    GetPickupsLocal();
                    GetPickupStatusesLocal();
                    GetSMSTemplateLocal();
                }

                // Runs with or without a session, so the company's BaseUrl and ApiVersion are
                // known before anyone signs in.
                GetClientDataLocal();
                // When a session was restored, GetSettingsLocal has already called StartListening
                // once, so on that path it runs twice.
                TrackLocation.StartListening();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Reloads only the reference lists and runner info from the tables, leaving shipments,
        /// pickups and processedShipments as they are in memory. With no awaits inside, it finishes
        /// before returning its task.
        /// </summary>
        public static async Task GetMatsterFilesLocal()
        {

            GetDeliveryStatusesLocal();
            GetReasonsLocal();
            GetLinksLocal();
            GetSettingsLocal();
            GetRecipientsLocal();
            GetRunnerInfoLocal();
            GetPickupStatusesLocal();

            GetSMSTemplateLocal();
        }

        //MARK: Common routines
        public static async Task<bool> GetClientsList(string url)
        {
            // clients is reset first, so a failed or non-200 request leaves an empty Clients
            // object rather than the earlier list. CallClientsAPI sends no headers and turns every
            // error into null, so the false branch covers network failures as well.
            try
            {
                clients = new Clients();
                object response = await CallClientsAPI(url);
                if (response == null)
                {
                    return false;
                }

                clients = JsonConvert.DeserializeObject<Clients>(response.ToString());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Not changed in this file; the live-location routines copy its value into
        /// LocationTrack.Speed before sending.
        /// </summary>
        public static double SessionTime { get; set; } = 0;
        /// <summary>
        /// Kept in memory only and appended to by AddLog without any limit here, so entries last
        /// until the process ends.
        /// </summary>
        public static List<Log> Logs = new List<Log>();

        /// <summary>
        /// Builds one line per entry: four tab-separated fields ending in CRLF. For example, Title
        /// "V7Login" with Body "timeout" gives "V7Login", tab, "timeout", tab, the time in the
        /// current culture's format, tab, "Error", then a line break.
        /// </summary>
        public static string GetMainLog()
        {
            string contents = "";

            foreach (Log log in Logs)
            {
                contents = contents + log.Title + "\t";
                contents = contents + log.Body + "\t";
                contents = contents + log.Time.ToString() + "\t";
                contents = contents + log.LogType.ToString() + "\r\n";
            }

            return contents;
        }
        /// <summary>
        /// When Title is omitted, CallerMemberName fills in the calling method's name, so a call
        /// from V7Login records "V7Login".
        /// </summary>
        public static void AddLog(LogType logType, string Data, [System.Runtime.CompilerServices.CallerMemberName] string Title = "")
        {
            Log log = new Log
            {
                Body = Data,
                LogType = logType,
                Title = Title,
                Time = System.DateTime.Now
            };

            Main.Logs.Add(log);
        }
        /// <summary>
        /// Chooses the HTTP verb in CallAPI and CallFreeAPI. For GET and DELETE, the serialized
        /// body is built but not sent.
        /// </summary>
        public enum MethodTypes
        {
            GET = 0,
            POST = 1,
            PUT = 2,
            DELETE = 3
        }
        /// <summary>
        /// Stamps the session with the current time and writes it back; InitializeSettings measures
        /// its 24-hour limit from this value. With no session it returns at once, and a write error
        /// is swallowed. It contains no await, so it completes before its task is returned.
        /// </summary>
        public static async Task UpdateLastActionTime()
        {
            try
            {
                if (Main.session == null)
                {
                    return;
                }
                Main.session.LastActionTime = DateTime.Now;
                DB.Update(Main.session);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// The result is the body text typed as object, and only a 200 OK counts as success; 201,
        /// 204 or any error status give null. Network and other exceptions are rethrown to the
        /// caller. The finally runs first in every case, so even a failed attempt extends the
        /// session's 24-hour window.
        /// </summary>
        public static async Task<object> CallAPI(string url, object contents, MethodTypes method)
        {
            try
            {
                // The body is always serialized; an empty anonymous object becomes "{}".
                StringContent strContents = new StringContent(JsonConvert.SerializeObject(contents), Encoding.UTF8, "application/json");
                HttpClient httpClient = new HttpClient();
                if (session != null)
                {
                    httpClient.DefaultRequestHeaders.Add("AccessToken", session.AccessToken);
                }
                else
                {
                    httpClient.DefaultRequestHeaders.Add("AccessToken", "");
                }
                httpClient.DefaultRequestHeaders.Add("MachineID", MachineID);
                // currentCompany must not be null here. GetClientDataLocal keeps it non-null by
                // falling back to a new Client.
                httpClient.DefaultRequestHeaders.Add("CompanyID", currentCompany.ClientID.ToString());
                if (TokenFCM != null)
                {
                    httpClient.DefaultRequestHeaders.Add("TokenFCM", TokenFCM);
                }
                else
                {
                    httpClient.DefaultRequestHeaders.Add("TokenFCM", "");
                }

                // Starts as BadRequest, so a MethodTypes value outside the four cases reaches the
                // status check as a failure and yields null.
                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.BadRequest);
                switch (method)
                {
                    case MethodTypes.GET: response = await httpClient.GetAsync(url); break;
                    case MethodTypes.POST: response = await httpClient.PostAsync(url, strContents); break;
                    case MethodTypes.PUT: response = await httpClient.PutAsync(url, strContents); break;
                    case MethodTypes.DELETE: response = await httpClient.DeleteAsync(url); break;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string values = await response.Content.ReadAsStringAsync();
                    return values;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                await UpdateLastActionTime();
            }
        }

        /// <summary>
        /// Always a POST, with headers on the request rather than the client. It does not call
        /// UpdateLastActionTime, so uploads do not extend the session window. A 401 gives null, and
        /// so does any 2xx other than 200. Every other error status throws HttpRequestException
        /// from EnsureSuccessStatusCode.
        /// </summary>
        public static async Task<string> CallFormDataAPI(string url, MultipartFormDataContent contents)
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                if (session != null)
                {
                    request.Headers.Add("AccessToken", session.AccessToken);
                }
                else
                {
                    request.Headers.Add("AccessToken", "");
                }
                request.Headers.Add("MachineID", MachineID);
                request.Headers.Add("CompanyID", currentCompany.ClientID.ToString());
                if (TokenFCM != null)
                {
                    request.Headers.Add("TokenFCM", TokenFCM);
                }
                else
                {
                    request.Headers.Add("TokenFCM", "");
                }
                request.Content = contents;

                HttpResponseMessage response = await httpClient.SendAsync(request);
                // A refused token comes back as null, like CallAPI's, so the caller signs in again.
                if (response.StatusCode != HttpStatusCode.Unauthorized)
                    response.EnsureSuccessStatusCode();
                // SendAsync buffers the body by default, so reading it here for the console and
                // again below returns the same text.
                Console.WriteLine(await response.Content.ReadAsStringAsync());

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string values = await response.Content.ReadAsStringAsync();
                    return values;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same headers and status handling as CallAPI, but without the finally. Calls made through
        /// it, such as the free-info request, do not touch LastActionTime and work before sign-in,
        /// with an empty AccessToken.
        /// </summary>
        public static async Task<object> CallFreeAPI(string url, object contents, MethodTypes method)
        {
            try
            {
                StringContent strContents = new StringContent(JsonConvert.SerializeObject(contents), Encoding.UTF8, "application/json");
                HttpClient httpClient = new HttpClient();
                if (session != null)
                {
                    httpClient.DefaultRequestHeaders.Add("AccessToken", session.AccessToken);
                }
                else
                {
                    httpClient.DefaultRequestHeaders.Add("AccessToken", "");
                }
                httpClient.DefaultRequestHeaders.Add("MachineID", MachineID);
                httpClient.DefaultRequestHeaders.Add("CompanyID", currentCompany.ClientID.ToString());
                if (TokenFCM != null)
                {
                    httpClient.DefaultRequestHeaders.Add("TokenFCM", TokenFCM);
                }
                else
                {
                    httpClient.DefaultRequestHeaders.Add("TokenFCM", "");
                }

                HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.BadRequest);
                switch (method)
                {
                    case MethodTypes.GET: response = await httpClient.GetAsync(url); break;
                    case MethodTypes.POST: response = await httpClient.PostAsync(url, strContents); break;
                    case MethodTypes.PUT: response = await httpClient.PutAsync(url, strContents); break;
                    case MethodTypes.DELETE: response = await httpClient.DeleteAsync(url); break;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string values = await response.Content.ReadAsStringAsync();
                    return values;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sends a bare GET with none of the usual headers. Unlike CallAPI, it turns exceptions
        /// into null instead of rethrowing them.
        /// </summary>
        public static async Task<object> CallClientsAPI(string url)
        {
            try
            {
                HttpClient httpClient = new HttpClient();

                HttpResponseMessage response = await httpClient.GetAsync(url);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string values = await response.Content.ReadAsStringAsync();
                    return values;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }

        }


        //MARK: Local DB manipulations
        public static void CreateLocalDB()
        {
            // CreateTable leaves an existing table and its rows in place, so running this on every
            // start keeps stored data. Each call has its own try, so one failing table does not
            // block the rest.
            try { DB.CreateTable<Session>(); } catch (Exception) { }
            try { DB.CreateTable<RunnerInfo>(); } catch (Exception) { }
            try { DB.CreateTable<DeliveryStatus>(); } catch (Exception) { }
            try { DB.CreateTable<Reason>(); } catch (Exception) { }
            try { DB.CreateTable<Link>(); } catch (Exception) { }
            try { DB.CreateTable<Setting>(); } catch (Exception) { }
            try { DB.CreateTable<Recipient>(); } catch (Exception) { }
            try { DB.CreateTable<Shipment>(); } catch (Exception) { }
            try { DB.CreateTable<Pickup>(); } catch (Exception) { }
            try { DB.CreateTable<PickupStatus>(); } catch (Exception) { }
            try { DB.CreateTable<SMSTemplate>(); } catch (Exception) { }
            try { DB.CreateTable<CommLog>(); } catch (Exception) { }
            try { DB.CreateTable<LocationTrack>(); } catch (Exception) { }
            try { DB.CreateTable<Client>(); } catch (Exception) { }
            try { DB.CreateTable<CompanyInfo>(); } catch (Exception) { }
            try { DB.CreateTable<ShipmentData>(); } catch (Exception) { }



        }

        /// <summary>
        /// runnerInfo becomes null when the table is empty. There is no await inside, so the work
        /// is done by the time the task returns.
        /// </summary>
        public static async Task<bool> GetRunnerInfoLocal()
        {
            try
            {
                runnerInfo = DB.Table<RunnerInfo>().FirstOrDefault();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// The list is replaced before the query, so if the read throws, the field is left as an
        /// empty list, not the previous contents and not null.
        /// </summary>
        public static async Task<bool> GetDeliveryStatusesLocal()
        {
            try
            {

                deliveryStatuses = new List<DeliveryStatus>();
                deliveryStatuses.AddRange(DB.Table<DeliveryStatus>());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern as the delivery statuses: a fresh list is filled from the table, and a
        /// failed read leaves it empty.
        /// </summary>
        public static async Task<bool> GetReasonsLocal()
        {
            try
            {
                reasons = new List<Reason>();
                reasons.AddRange(DB.Table<Reason>());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// A failed read leaves links as an empty list, not null.
        /// </summary>
        public static async Task<bool> GetLinksLocal()
        {
            try
            {
                links = new List<Link>();
                links.AddRange(DB.Table<Link>());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Tracking is started only after the list is filled. If the read throws, the catch skips
        /// StartListening and settings stays an empty list, so the setting lookups below see no
        /// entries.
        /// </summary>
        public static async Task<bool> GetSettingsLocal()
        {
            try
            {
                settings = new List<Setting>();
                settings.AddRange(DB.Table<Setting>());
                TrackLocation.StartListening();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static async Task<bool> GetRecipientsLocal()
        {
            try
            {
                recipients = new List<Recipient>();
                recipients.AddRange(DB.Table<Recipient>());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Rows stay in the Shipment table until UpdateRunnerData removes the ones the server
        /// confirmed, so this reload includes delivered shipments that have not yet been sent.
        /// </summary>
        public static async Task<bool> GetShipmentsLocal()
        {
            try
            {
                shipments = new List<Shipment>();
                shipments.AddRange(DB.Table<Shipment>());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Reads the ShipmentData table, which ClearDatabase empties; the runner-data syncs below
        /// leave it alone.
        /// </summary>
        public static async Task<bool> GetProcessedShipmentsLocal()
        {
            try
            {
                processedShipments = new List<ShipmentData>();
                processedShipments.AddRange(DB.Table<ShipmentData>());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static async Task<bool> GetPickupStatusesLocal()
        {
            try
            {
                pickupStatuses = new List<PickupStatus>();
                pickupStatuses.AddRange(DB.Table<PickupStatus>());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// As with shipments, pickups remain stored until a sync confirms them, so edited but
        /// unsent pickups come back here.
        /// </summary>
        public static async Task<bool> GetPickupsLocal()
        {
            try
            {
                pickups = new List<Pickup>();
                pickups.AddRange(DB.Table<Pickup>());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The SMSTemplate table is filled by GetRunnerData and not emptied by ClearDatabase, so
        /// templates from an earlier sign-in can still load here.
        /// </summary>
        public static async Task<bool> GetSMSTemplateLocal()
        {
            try
            {
                SMSTemplates = new List<SMSTemplate>();
                SMSTemplates.AddRange(DB.Table<SMSTemplate>());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        //MARK: global functions
        public static void SendNotification(string Title, string Body)
        {
            // DependencyService resolves the platform's INotification implementation. If none is
            // registered, Get returns null and the next line throws to the caller.
            var notification = DependencyService.Get<INotification>();
            notification.CreateNotification(Title, Body);
        }


        /// <summary>
        /// Produces "CompanyName-RunnerID-Username", for example "Co-42-runner1". If session or its
        /// Username is null, the exception is caught and "" is returned.
        /// </summary>
        public static string GetTitle()
        {
            string title = "";
            try
            {
                int runnerID = session.RunnerID;
                string runnerName = session.Username.ToString();

                title = currentCompany.CompanyName + "-" + runnerID.ToString() + "-" + runnerName;


            }
            catch (Exception)
            {

            }

            return title;
        }

        /// <summary>
        /// Packs day, hour, minute and second into two digits each and parses the result. Day 5 at
        /// 09:07:03 gives "05090703", or 5090703. The range runs from 1000000 (day 1, 00:00:00) to
        /// 31235959, well within int. The same moment in another month yields the same number.
        /// </summary>
        public static int GetSerial()
        {
            int serial = 0;
            try
            {
                string Day = DateTime.Now.Day.ToString("00");
                string Hour = DateTime.Now.Hour.ToString("00");
                string Minut = DateTime.Now.Minute.ToString("00");
                string Second = DateTime.Now.Second.ToString("00");

                serial = System.Convert.ToInt32(Day + Hour + Minut + Second);
            }
            catch (Exception)
            {

            }
            return serial;
        }

        public static string currentLanguage = "";
        /// <summary>
        /// Starts as an empty Client, so BaseUrl and ApiVersion hold default values until
        /// GetClientDataLocal replaces it.
        /// </summary>
        public static Client currentCompany = new Client();
        public static bool IsValidInternet(bool ShowAlert)
        {
            return true;
        }

        /// <summary>
        /// Returns false only when the GPS setting is on and location is unavailable. DisplayAlert
        /// is not awaited, so the method returns while the alert is still showing.
        /// </summary>
        public static bool IsValidGPS(bool ShowAlert)
        {
            if (RequireGPS() && !IsLocationEnabled())
            {
                if (ShowAlert)
                {
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.General_Error, AppResources.ShipmentPage_GPSClosed, AppResources.General_OK);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when setting 7002 exists with the exact value "1"; "true", " 1" or a missing
        /// entry give false. settings must already be loaded: while it is null, Find throws and the
        /// exception reaches the caller.
        /// </summary>
        public static bool RequireGPS()
        {
            Setting objRes = settings.Find(x => x.SettingID == 7002);
            if (objRes == null)
            {
                return false;
            }

            if (objRes.SettingValue == "1")
            {
                return true;
            }
            return false;
        }

        //MARK: TrackLocation settings routines
        public static string GetTrackingMode()
        {
            // Setting 7000 equal to "1" selects "timer"; a missing, blank or other value selects
            // "event". The catch also gives "event" when settings is still null.
            try
            {
                Setting objRes = settings.Find(x => x.SettingID == 7000);

                if (objRes == null || String.IsNullOrWhiteSpace(objRes.SettingValue) || objRes.SettingValue != "1")
                {
                    return "event";
                }
                else
                {
                    return "timer";
                }
            }
            catch (Exception ex)
            {
                return "event";
            }
        }

        /// <summary>
        /// A missing or blank setting 7001 gives 0. Convert.ToInt32 accepts surrounding spaces, so
        /// " 30 " gives 30, but a non-numeric value throws FormatException to the caller. A null
        /// settings list throws as well.
        /// </summary>
        public static int GetTrackingInterval()
        {
            Setting objRes = settings.Find(x => x.SettingID == 7001);
            if (objRes == null || String.IsNullOrWhiteSpace(objRes.SettingValue))
            {
                return 0;
            }

            return Convert.ToInt32(objRes.SettingValue);
        }

        /// <summary>
        /// On only for setting 7004 equal to exactly "1"; every other case gives false.
        /// </summary>
        public static bool GetIsReadyForOrders()
        {
            Setting objRes = settings.Find(x => x.SettingID == 7004);
            if (objRes == null || string.IsNullOrWhiteSpace(objRes.SettingValue) || objRes.SettingValue != "1")
            {
                return false;
            }


            return true;

        }

        /// <summary>
        /// Setting 7003 must be exactly "1"; a missing entry or any other value turns the option
        /// off.
        /// </summary>
        public static bool PartialDeliveryForAll()
        {
            Setting objRes = settings.Find(x => x.SettingID == 7003);
            if (objRes == null)
            {
                return false;
            }

            if (objRes.SettingValue == "1")
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// PhoneDialer.Open throws ArgumentNullException for a null or empty number and
        /// FeatureNotSupportedException where no dialer exists. All failures are swallowed, so the
        /// caller gets no signal.
        /// </summary>
        public static void PlacePhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the platform's composer with the number and text filled in; the user still sends
        /// it. Any failure, such as missing SMS support, is swallowed.
        /// </summary>
        public static async Task SendSMSAsync(string number, string message)
        {
            try
            {
                var sms = new Xamarin.Essentials.SmsMessage { Body = message, Recipients = { number } };
                await Xamarin.Essentials.Sms.ComposeAsync(sms);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or see errors; the catch keeps exceptions from
        /// escaping. Spaces are removed and a leading 0 is added, so "12 345 678" becomes
        /// "012345678" while "0123" stays as it is. A null number or one that is empty after
        /// cleanup opens nothing.
        /// </summary>
        public static async void CallOrSMSAsync(string Tel)
        {
            try
            {
                if (Tel != null)
                {
                    Tel = Tel.Replace(" ", "");
                    Tel = Tel.Trim();
                    if (Tel != "")
                    {
                        if (!Tel.StartsWith("0"))
                        {
                            Tel = "0" + Tel;
                        }
                        CallOrSMSPage page = new CallOrSMSPage { PhoneNumber = Tel };
                        await App.Navigation().PushModalAsync(page);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The trimmed address is percent-escaped, so "1 Main St" becomes "1%20Main%20St", and is
        /// placed in the platform's map URI. A blank address, or any platform besides iOS, Android
        /// and UWP, opens nothing.
        /// </summary>
        public static async void OpenMap(string Address)
        {
            if (Address != null)
            {
                Address = Uri.EscapeDataString(Address.Trim());
                if (Address != "")
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await Launcher.OpenAsync("http://maps.apple.com/?q=" + Address);
                    }
                    else if (Device.RuntimePlatform == "Android")
                    {
                        await Launcher.OpenAsync("geo:0,0?q=" + Address);
                    }
                    else if (Device.RuntimePlatform == "UWP")
                    {
                        await Launcher.OpenAsync("bingmaps:?where=" + Address);
                    }
                }
            }
        }

        /// <summary>
        /// Requests a fix with 50-meter accuracy and a 5-second timeout. When location is off, or
        /// the request throws or times out, callers get a Position with default coordinates instead
        /// of an exception.
        /// </summary>
        public static async Task<Position> GetPosition()
        {
            var locator = Plugin.Geolocator.CrossGeolocator.Current;
            locator.DesiredAccuracy = 50;
            TimeSpan interval = new TimeSpan(0, 0, 5);

            try
            {
                Position position = new Position();
                if (IsLocationEnabled())
                {

                    position = await locator.GetPositionAsync(interval);

                }
                return position;
            }
            catch (Exception ex)
            {
                return new Position();
            }

        }

        /// <summary>
        /// IsSupported is checked first because CrossGeolocator.Current is only meaningful on
        /// supported platforms. After that, the device must both have location hardware and have it
        /// switched on.
        /// </summary>
        public static bool IsLocationEnabled()
        {
            if (!CrossGeolocator.IsSupported) return false;
            if (!CrossGeolocator.Current.IsGeolocationAvailable) return false;
            if (!CrossGeolocator.Current.IsGeolocationEnabled) return false;

            return true;
        }

        public static void GetClientDataLocal()
        {
            try
            {
                // With an empty Client table, FirstOrDefault returns null and GetClientDebug then
                // throws. The catch replaces it with a new Client, so currentCompany is not null
                // after this method.
                currentCompany = DB.Table<Client>().FirstOrDefault();
                GetClientDebug();
            }
            catch (Exception ex)
            {
                currentCompany = new Client();
            }

        }

        /// <summary>
        /// Forces ShowLogo on each time the company is loaded, whatever value was stored.
        /// </summary>
        public static void GetClientDebug()
        {
            currentCompany.ShowLogo = true;
        }

        public static string imgLogoFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ClientLogo.png");
        public static CompanyFreeInfo companyFreeInfo = new CompanyFreeInfo();

        //MARK: - API V6 routines
        static async Task<bool> V6GetCompanyFreeInfo()
        {
            // BaseUrl is joined with no separator, so it must end in "/"; otherwise the host and
            // "api" run together. Every versioned URL below follows the same rule.
            string url = currentCompany.BaseUrl + "api/Free/v4/GetFreeInfo";
            try
            {
                var request = new { };
                object response = await CallFreeAPI(url, request, MethodTypes.GET);

                if (response == null)
                {
                    return false;
                }
                companyFreeInfo = JsonConvert.DeserializeObject<CompanyFreeInfo>(response.ToString());

                // The CompanyInfo table is emptied and refilled only when the reply deserialized
                // into an object, so it keeps a single row.
                if (companyFreeInfo != null)
                {
                    DB.DeleteAll<CompanyInfo>();
                    DB.Insert(companyFreeInfo.CompanyInfo);

                }


                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// A reply counts as a sign-in only when its Username matches the requested one exactly,
        /// case included. The password is kept on the session and in SecureStorage so that the sync
        /// routines can sign in again by themselves. A null reply leaves the old session untouched.
        /// </summary>
        static async Task<bool> V6Login(string username, string password)
        {
            string url = currentCompany.BaseUrl + "api/RunnerUsers/V6/Login";

            try
            {

                var request = new { username, password };
                object response = await CallAPI(url, request, MethodTypes.POST);

                if (response == null)
                {
                    return false;
                }

                // Cleared before parsing, so if deserialization throws, the app ends up with no
                // session rather than the previous one.
                session = null;
                session = JsonConvert.DeserializeObject<Session>(response.ToString());


                if (session != null && session.Username == username)
                {
                    session.Password = password;
                    DB.DeleteAll<Session>();
                    DB.Insert(session);
                    // InitializeSettings reads these two keys back on the next start.
                    await SecureStorage.SetAsync("AccessToken", session.AccessToken);
                    await SecureStorage.SetAsync("Password", password);
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                AddLog(LogType.Error, ex.Message);
                return false;
            }
        }
        /// <summary>
        /// RunnerID is read before the try, so with no session this throws before any request.
        /// Otherwise the server's answer is ignored: local data is cleared and true is returned
        /// even when the call failed.
        /// </summary>
        static async Task<bool> V6Logout()
        {

            int ID = Main.session.RunnerID;
            string url = currentCompany.BaseUrl + "api/RunnerUsers/V6/Logout/" + ID.ToString();
            try
            {
                var request = new { };
                object response = await CallAPI(url, request, MethodTypes.POST);

            }
            catch (Exception ex)
            {

            }

            ClearDatabase();


            return true;
        }
        /// <summary>
        /// A null reply returns false with every list unchanged; this routine does not sign in
        /// again. Memory is replaced before the tables, so a database error partway through leaves
        /// new lists in memory beside some old rows, and returns false.
        /// </summary>
        static async Task<bool> V6GetRunnerData()
        {
            int ID = Main.session.RunnerID;

            string URL = currentCompany.BaseUrl + "api/RunnerUsers/V6/GetRunnerData/" + ID.ToString();

            try
            {
                var request = new { };
                object response = await CallAPI(URL, request, MethodTypes.GET);

                if (response == null)
                {
                    return false;
                }
                RunnerData newRunner = JsonConvert.DeserializeObject<RunnerData>(response.ToString());




                deliveryStatuses = newRunner.DeliveryStatuses;
                reasons = newRunner.Reasons;
                links = newRunner.Links;
                settings = newRunner.Settings;
                recipients = newRunner.Recipients;
                pickupStatuses = newRunner.PickupStatuses;
                shipments = newRunner.Shipments;
                pickups = newRunner.Pickups;

                runnerInfo = newRunner.RunnerInfo;
                SMSTemplates = newRunner.SMSTemplates;


                DB.DeleteAll<DeliveryStatus>();
                // The second argument runs each InsertAll inside one transaction, so a table gets
                // either all of its new rows or none of them.
                DB.InsertAll(deliveryStatuses, true);

                DB.DeleteAll<Reason>();
                DB.InsertAll(reasons, true);

                DB.DeleteAll<Link>();
                DB.InsertAll(links, true);

                DB.DeleteAll<Setting>();
                DB.InsertAll(settings, true);

                DB.DeleteAll<SMSTemplate>();
                DB.InsertAll(SMSTemplates, true);

                DB.DeleteAll<Recipient>();
                DB.InsertAll(recipients, true);

                DB.DeleteAll<PickupStatus>();
                DB.InsertAll(pickupStatuses, true);

                DB.DeleteAll<Shipment>();
                DB.InsertAll(shipments, true);

                DB.DeleteAll<Pickup>();
                DB.InsertAll(pickups, true);


                DB.DeleteAll<RunnerInfo>();
                DB.Insert(runnerInfo);

                // Stored communication logs and location tracks are dropped here, including any
                // that UpdateRunnerData had not yet sent.
                DB.DeleteAll<CommLog>();
                DB.DeleteAll<LocationTrack>();

                TrackLocation.StartListening();





                return true;


            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Changes Speed and AltitudeAccuracy on the object the caller passed in. On a null reply
        /// it signs in with the stored credentials and posts once more. False means the retry or
        /// the sign-in failed, or something threw.
        /// </summary>
        static async Task<bool> V6UpdateLiveLocation(LocationTrack locationTrack)
        {
            int ID = Main.session.RunnerID;
            locationTrack.Speed = SessionTime;
            locationTrack.AltitudeAccuracy = 0;

            string url = currentCompany.BaseUrl + "api/RunnerUsers/V6/UpdateLiveLocation/" + ID.ToString();

            try
            {
                var contents = locationTrack;
                object response = await Main.CallAPI(url, contents, MethodTypes.POST);
                if (response == null)
                {
                    if (await V6Login(Main.session.Username, Main.session.Password))
                    {
                        response = await Main.CallAPI(url, contents, MethodTypes.POST);
                        if (response == null)
                        {
                            return false;
                        }
                        //do nothing
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends every pickup marked Updated, every shipment marked Delivered or NotDelivered, and
        /// every stored CommLog and LocationTrack row. Only items the reply confirms are removed
        /// from memory and the database; the rest are sent again on the next call. For example,
        /// with three delivered shipments and two confirmed, one stays queued.
        /// </summary>
        static async Task<bool> V6UpdateRunnerData()
        {
            int id = Main.session.RunnerID;

            string url = currentCompany.BaseUrl + "api/RunnerUsers/V6/UpdateRunnerData/" + id.ToString();
            try
            {
                // A null pickups or shipments list throws here, and the catch turns that into
                // false before anything is sent.
                List<Pickup> pickupUpds = pickups.FindAll(pickup => pickup.Updated);
                List<Shipment> shipmentUpds = shipments.FindAll(shipment => (shipment.Delivered | shipment.NotDelivered));

                List<CommLog> tempCommLogs = new List<CommLog>();
                tempCommLogs.AddRange(DB.Table<CommLog>());

                List<LocationTrack> tempTracks = new List<LocationTrack>();
                tempTracks.AddRange(DB.Table<LocationTrack>());


                var contents = new
                {
                    PickupUpds = pickupUpds,
                    ShipmentUpds = shipmentUpds,
                    CommLogs = tempCommLogs,
                    LocationTracks = tempTracks

                };

                object response = await Main.CallAPI(url, contents, MethodTypes.POST);
                if (response == null)
                {
                    if (await V6Login(Main.session.Username, Main.session.Password))
                    {
                        response = await Main.CallAPI(url, contents, MethodTypes.POST);
                        if (response == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                // The reply is applied whether it came at once or after signing in again.
                {
                    // Each section of the reply is checked for null on its own, so a reply
                    // confirming only shipments leaves pickups, logs and tracks queued.
                    DataUpdated dataUpdated = JsonConvert.DeserializeObject<DataUpdated>(response.ToString());

                    if (dataUpdated.ShipmentUpdts != null)
                    {
                        for (int i = 0; i < dataUpdated.ShipmentUpdts.Count; i++)
                        {
                            ShipmentUpdt shipmentUpdt = dataUpdated.ShipmentUpdts[i];
                            if (shipmentUpdt != null && shipmentUpdt.Updated == true)
                            {
                                // Find returns the first shipment with that AWB, so each
                                // confirmation removes a single entry from both the list and the
                                // table.
                                Shipment temp = shipments.Find(x => x.AWB == shipmentUpdt.AWB);
                                shipments.Remove(temp);
                                DB.Delete(temp);

                            }
                        }
                    }

                    if (dataUpdated.PickupUpdts != null)
                    {
                        for (int i = 0; i < dataUpdated.PickupUpdts.Count; i++)
                        {
                            PickupUpdt pickupUpdt = dataUpdated.PickupUpdts[i];
                            if (pickupUpdt != null && pickupUpdt.Updated == true)
                            {
                                Pickup temp = pickups.Find(x => x.PickupID == pickupUpdt.PickupID);
                                pickups.Remove(temp);
                                DB.Delete(temp);

                            }
                        }
                    }

                    if (dataUpdated.CommLogUpdts != null)
                    {
                        for (int i = 0; i < dataUpdated.CommLogUpdts.Count; i++)
                        {
                            CommLogUpdt commLogUpdt = dataUpdated.CommLogUpdts[i];
                            if (commLogUpdt != null && commLogUpdt.Updated == true)
                            {
                                // CommLogs and tracks are matched in the copies read at the start
                                // of this call, so rows stored while the request was running are
                                // not touched.
                                CommLog temp = tempCommLogs.Find(x => x.Serial == commLogUpdt.Serial);
                                tempCommLogs.Remove(temp);
                                DB.Delete(temp);

                            }
                        }
                    }

                    if (dataUpdated.LocationTrackUpdts != null)
                    {
                        for (int i = 0; i < dataUpdated.LocationTrackUpdts.Count; i++)
                        {
                            LocationTrackUpdt locationTrackUpdt = dataUpdated.LocationTrackUpdts[i];
                            if (locationTrackUpdt != null && locationTrackUpdt.Updated == true)
                            {
                                LocationTrack temp = tempTracks.Find(x => x.Serial == locationTrackUpdt.Serial);
                                tempTracks.Remove(temp);
                                DB.Delete(temp);

                            }
                        }
                    }

                    // RunnerInfo is replaced only when the reply includes it; otherwise the stored
                    // row is kept.
                    if (dataUpdated.RunnerInfo != null)
                    {
                        runnerInfo = dataUpdated.RunnerInfo;
                        DB.DeleteAll<RunnerInfo>();
                        DB.Insert(runnerInfo);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// The reply is ignored: true means the request finished without throwing, whatever its
        /// status. UserID is sent as 0 and the runner is identified by the RunnerID in the URL.
        /// </summary>
        static async Task<bool> V6UpdateTokenFCM()
        {
            try
            {
                if (session == null)
                {
                    return false;
                }
                if (TokenFCM == null)
                {
                    return false;
                }


                V6RunnerUser v6RunnerUser = new V6RunnerUser();
                v6RunnerUser.UserID = 0;
                v6RunnerUser.TokenFCM = TokenFCM;

                int ID = Main.session.RunnerID;

                string URL = currentCompany.BaseUrl + "api/RunnerUsers/V6/UpdateTokenFCM/" + ID.ToString();

                object response = await Main.CallAPI(URL, v6RunnerUser, MethodTypes.POST);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        //MARK: - API V7 routines

        static async Task<bool> V7GetCompanyFreeInfo()
        {
            // Mirrors the V6 routine; the URL is the same, and only the wrapper's choice between
            // the two differs.
            string url = currentCompany.BaseUrl + "api/Free/v4/GetFreeInfo";
            try
            {
                var request = new { };
                object response = await CallFreeAPI(url, request, MethodTypes.GET);

                if (response == null)
                {
                    return false;
                }
                companyFreeInfo = JsonConvert.DeserializeObject<CompanyFreeInfo>(response.ToString());

                if (companyFreeInfo != null)
                {
                    DB.DeleteAll<CompanyInfo>();
                    DB.Insert(companyFreeInfo.CompanyInfo);

                }


                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same checks as V6Login against the V7 path: an exact Username match, the password stored
        /// for automatic sign-in, and a null reply leaving the old session in place.
        /// </summary>
        static async Task<bool> V7Login(string username, string password)
        {
            string url = currentCompany.BaseUrl + "api/RunnerUsers/V7/Login";
            try
            {
                var request = new { username, password };
                object response = await CallAPI(url, request, MethodTypes.POST);

                if (response == null)
                {
                    return false;
                }

                // Cleared first so that a parse failure leaves no session rather than the one
                // before it.
                session = null;
                session = JsonConvert.DeserializeObject<Session>(response.ToString());

                if (session != null && session.Username == username)
                {
                    session.Password = password;
                    DB.DeleteAll<Session>();
                    DB.Insert(session);
                    await SecureStorage.SetAsync("AccessToken", session.AccessToken);
                    await SecureStorage.SetAsync("Password", password);
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                AddLog(LogType.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// With no session, the RunnerID read throws before the try. Otherwise the reply and any
        /// request error are ignored and true is returned.
        /// </summary>
        static async Task<bool> V7StartReadyForOrders()
        {
            int ID = Main.session.RunnerID;
            string url = currentCompany.BaseUrl + "api/RunnerUsers/V7/StartReadyForOrders/" + ID.ToString();
            try
            {
                var request = new { };
                object response = await CallAPI(url, request, MethodTypes.POST);

            }
            catch (Exception ex)
            {

            }


            return true;
        }
        /// <summary>
        /// Same shape as the start call: errors after the RunnerID read are swallowed and the
        /// result is true.
        /// </summary>
        static async Task<bool> V7StopReadyForOrders()
        {
            int ID = Main.session.RunnerID;
            string url = currentCompany.BaseUrl + "api/RunnerUsers/V7/StopReadyForOrders/" + ID.ToString();
            try
            {
                var request = new { };
                object response = await CallAPI(url, request, MethodTypes.POST);

            }
            catch (Exception ex)
            {

            }


            return true;
        }
        /// <summary>
        /// Local data is cleared after the call whether or not the server accepted it.
        /// </summary>
        static async Task<bool> V7Logout()
        {

            int ID = Main.session.RunnerID;
            string url = currentCompany.BaseUrl + "api/RunnerUsers/V7/Logout/" + ID.ToString();
            try
            {
                var request = new { };
                object response = await CallAPI(url, request, MethodTypes.POST);

            }
            catch (Exception ex)
            {

            }

            ClearDatabase();


            return true;
        }

        /// <summary>
        /// Replaces each list in memory, then empties and refills the matching table. Stored
        /// CommLog and LocationTrack rows are discarded, and tracking restarts with the new
        /// settings list in place.
        /// </summary>
        static async Task<bool> V7GetRunnerData()
        {
            int id = Main.session.RunnerID;

            string url = currentCompany.BaseUrl + "api/RunnerUsers/V7/GetRunnerData/" + id.ToString();

            try
            {
                var request = new { };
                object response = await CallAPI(url, request, MethodTypes.GET);

                if (response == null)
                {
                    return false;
                }
                RunnerData newRunner = JsonConvert.DeserializeObject<RunnerData>(response.ToString());

                deliveryStatuses = newRunner.DeliveryStatuses;
                reasons = newRunner.Reasons;
                links = newRunner.Links;
                settings = newRunner.Settings;
                recipients = newRunner.Recipients;
                pickupStatuses = newRunner.PickupStatuses;
                shipments = newRunner.Shipments;
                pickups = newRunner.Pickups;

                runnerInfo = newRunner.RunnerInfo;
                SMSTemplates = newRunner.SMSTemplates;

                // Each InsertAll runs in its own transaction, so the tables are refreshed one by
                // one rather than all together.
                DB.DeleteAll<DeliveryStatus>();
                DB.InsertAll(deliveryStatuses, true);

                DB.DeleteAll<Reason>();
                DB.InsertAll(reasons, true);

                DB.DeleteAll<Link>();
                DB.InsertAll(links, true);

                DB.DeleteAll<Setting>();
                DB.InsertAll(settings, true);

                DB.DeleteAll<SMSTemplate>();
                DB.InsertAll(SMSTemplates, true);

                DB.DeleteAll<Recipient>();
                DB.InsertAll(recipients, true);

                DB.DeleteAll<PickupStatus>();
                DB.InsertAll(pickupStatuses, true);

                DB.DeleteAll<Shipment>();
                DB.InsertAll(shipments, true);

                DB.DeleteAll<Pickup>();
                DB.InsertAll(pickups, true);


                DB.DeleteAll<RunnerInfo>();
                DB.Insert(runnerInfo);

                DB.DeleteAll<CommLog>();
                DB.DeleteAll<LocationTrack>();

                TrackLocation.StartListening();

                return true;


            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The passed track is changed in place before posting, and a null reply leads to one
        /// sign-in and one resend.
        /// </summary>
        static async Task<bool> V7UpdateLiveLocation(LocationTrack locationTrack)
        {
            int ID = Main.session.RunnerID;
            locationTrack.Speed = SessionTime;
            locationTrack.AltitudeAccuracy = 0;

            string url = currentCompany.BaseUrl + "api/RunnerUsers/V7/UpdateLiveLocation/" + ID.ToString();
            try
            {
                var contents = locationTrack;
                object response = await Main.CallAPI(url, contents, MethodTypes.POST);
                if (response == null)
                {
                    if (await V7Login(Main.session.Username, Main.session.Password))
                    {
                        response = await Main.CallAPI(url, contents, MethodTypes.POST);
                        if (response == null)
                        {
                            return false;
                        }
                        //do nothing
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the same batch as the V6 sync and removes only what the reply marks Updated.
        /// Unconfirmed shipments, pickups, logs and tracks stay for the next run.
        /// </summary>
        static async Task<bool> V7UpdateRunnerData()
        {
            int id = Main.session.RunnerID;

            string url = currentCompany.BaseUrl + "api/RunnerUsers/V7/UpdateRunnerData/" + id.ToString();
            try
            {
                List<Pickup> pickupUpds = pickups.FindAll(pickup => pickup.Updated);
                List<Shipment> shipmentUpds = shipments.FindAll(shipment => (shipment.Delivered | shipment.NotDelivered));

                List<CommLog> tempCommLogs = new List<CommLog>();
                tempCommLogs.AddRange(DB.Table<CommLog>());

                List<LocationTrack> tempTracks = new List<LocationTrack>();
                tempTracks.AddRange(DB.Table<LocationTrack>());


                var contents = new
                {
                    PickupUpds = pickupUpds,
                    ShipmentUpds = shipmentUpds,
                    CommLogs = tempCommLogs,
                    LocationTracks = tempTracks

                };

                object response = await Main.CallAPI(url, contents, MethodTypes.POST);
                if (response == null)
                {
                    if (await V7Login(Main.session.Username, Main.session.Password))
                    {
                        response = await Main.CallAPI(url, contents, MethodTypes.POST);
                        if (response == null)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                // The reply is applied whether it came at once or after signing in again.
                {
                    // A reply of JSON null makes dataUpdated null, and the next line throws into
                    // the catch, returning false.
                    DataUpdated dataUpdated = JsonConvert.DeserializeObject<DataUpdated>(response.ToString());

                    if (dataUpdated.ShipmentUpdts != null)
                    {
                        for (int i = 0; i < dataUpdated.ShipmentUpdts.Count; i++)
                        {
                            ShipmentUpdt shipmentUpdt = dataUpdated.ShipmentUpdts[i];
                            if (shipmentUpdt != null && shipmentUpdt.Updated == true)
                            {
                                // Confirmed shipments leave both the list and the table, so later
                                // UploadPOD runs no longer see them.
                                Shipment temp = shipments.Find(x => x.AWB == shipmentUpdt.AWB);
                                shipments.Remove(temp);
                                DB.Delete(temp);

                            }
                        }
                    }

                    if (dataUpdated.PickupUpdts != null)
                    {
                        for (int i = 0; i < dataUpdated.PickupUpdts.Count; i++)
                        {
                            PickupUpdt pickupUpdt = dataUpdated.PickupUpdts[i];
                            if (pickupUpdt != null && pickupUpdt.Updated == true)
                            {
                                Pickup temp = pickups.Find(x => x.PickupID == pickupUpdt.PickupID);
                                pickups.Remove(temp);
                                DB.Delete(temp);

                            }
                        }
                    }

                    if (dataUpdated.CommLogUpdts != null)
                    {
                        for (int i = 0; i < dataUpdated.CommLogUpdts.Count; i++)
                        {
                            CommLogUpdt commLogUpdt = dataUpdated.CommLogUpdts[i];
                            if (commLogUpdt != null && commLogUpdt.Updated == true)
                            {
                                CommLog temp = tempCommLogs.Find(x => x.Serial == commLogUpdt.Serial);
                                tempCommLogs.Remove(temp);
                                DB.Delete(temp);

                            }
                        }
                    }

                    if (dataUpdated.LocationTrackUpdts != null)
                    {
                        for (int i = 0; i < dataUpdated.LocationTrackUpdts.Count; i++)
                        {
                            LocationTrackUpdt locationTrackUpdt = dataUpdated.LocationTrackUpdts[i];
                            if (locationTrackUpdt != null && locationTrackUpdt.Updated == true)
                            {
                                // Tracks are looked up in the copy taken before sending, matching
                                // the confirmation by Serial.
                                LocationTrack temp = tempTracks.Find(x => x.Serial == locationTrackUpdt.Serial);
                                tempTracks.Remove(temp);
                                DB.Delete(temp);

                            }
                        }
                    }

                    if (dataUpdated.RunnerInfo != null)
                    {
                        runnerInfo = dataUpdated.RunnerInfo;
                        DB.DeleteAll<RunnerInfo>();
                        DB.Insert(runnerInfo);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// Posts the current token for the signed-in runner, ignores the reply, and returns true
        /// unless there is no session or token, or the call throws.
        /// </summary>
        static async Task<bool> V7UpdateTokenFCM()
        {
            try
            {
                if (session == null)
                {
                    return false;
                }
                if (TokenFCM == null)
                {
                    return false;
                }


                V7RunnerUser v7RunnerUser = new V7RunnerUser();
                v7RunnerUser.UserID = 0;
                v7RunnerUser.TokenFCM = TokenFCM;

                int ID = Main.session.RunnerID;

                string URL = currentCompany.BaseUrl + "api/RunnerUsers/V7/UpdateTokenFCM/" + ID.ToString();

                object response = await Main.CallAPI(URL, v7RunnerUser, MethodTypes.POST);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Uploads one photo per shipment that has a PhotoPath and is not yet marked uploaded. The
        /// first shipment whose upload fails ends the loop with false, leaving it and the ones
        /// after it for the next run. A missing photo file makes File.OpenRead throw, which also
        /// gives false.
        /// </summary>
        static async Task<bool> V7UploadPOD()
        {
            int id = Main.session.RunnerID;
            string url = currentCompany.BaseUrl + "api/RunnerUsers/V7/UploadPOD";
            try
            {
                List<Shipment> shipmentPODs = shipments.FindAll(shipment => !String.IsNullOrEmpty(shipment.PhotoPath) && shipment.IsUploadedPOD == false);

                foreach (Shipment shipment in shipmentPODs)
                {
                    using MultipartFormDataContent multipartContent = new MultipartFormDataContent();
                    // The form field "file" carries the photo, with its full path as the file
                    // name, and "AWB" ties it to the shipment. Disposing the multipart content at
                    // the end of each pass also disposes the StreamContent it holds.
                    multipartContent.Add(new StreamContent(File.OpenRead(shipment.PhotoPath)), "file", shipment.PhotoPath);
                    multipartContent.Add(new StringContent(shipment.AWB), "AWB");

                    string response = await CallFormDataAPI(url, multipartContent);
                    if (response == null)
                    {
                        if (await V7Login(Main.session.Username, Main.session.Password))
                        {
                            response = await Main.CallFormDataAPI(url, multipartContent);
                            if (response == null)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // The reply is applied whether it came at once or after signing in again.
                    {
                        // The flag is set on the shipment object that the shipments list also
                        // holds, so the next UploadPOD skips it. When Success is false, the loop
                        // moves on and the shipment is tried again later.
                        GeneralResponse generalResponse = JsonConvert.DeserializeObject<GeneralResponse>(response);
                        if (generalResponse.Success)
                        {
                            shipment.IsUploadedPOD = true;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        //MARK: - General API Routines
        public static async Task<bool> Login(string username, string password)
        {
            // ApiVersion 7 uses the V7 routine, and every other value, including a default 0, uses
            // V6.
            switch (currentCompany.ApiVersion)
            {
                case 7: return await V7Login(username, password);
                default: return await V6Login(username, password);
            }

        }

        /// <summary>
        /// The catch turns any exception, such as the one thrown with no session, into false.
        /// StopReadyForOrders has no such catch.
        /// </summary>
        public static async Task<bool> StartReadyForOrders()
        {
            try
            {
                switch (currentCompany.ApiVersion)
                {
                    case 7: return await V7StartReadyForOrders();
                    default: return await V7StartReadyForOrders();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<bool> StopReadyForOrders()
        {
            switch (currentCompany.ApiVersion)
            {
                case 7: return await V7StopReadyForOrders();
                default: return await V7StopReadyForOrders();
            }
        }
        /// <summary>
        /// Only ApiVersion 7 takes the V7 path; any other value falls back to V6.
        /// </summary>
        public static async Task<bool> Logout()
        {
            switch (currentCompany.ApiVersion)
            {
                case 7: return await V7Logout();
                default: return await V6Logout();
            }

        }
        /// <summary>
        /// Dispatches on ApiVersion: 7 selects the V7 routine, anything else the V6 one.
        /// </summary>
        public static async Task<bool> GetRunnerData()
        {
            switch (currentCompany.ApiVersion)
            {
                case 7: return await V7GetRunnerData();
                default: return await V6GetRunnerData();
            }
        }

        /// <summary>
        /// 7 selects the V7 routine and every other version the V6 one; both call the same URL.
        /// </summary>
        public static async Task<bool> GetCompanyFreeInfo()
        {
            switch (currentCompany.ApiVersion)
            {
                case 7: return await V7GetCompanyFreeInfo();
                default: return await V6GetCompanyFreeInfo();
            }
        }

        /// <summary>
        /// Both versions change the passed track and may sign in once before giving up.
        /// </summary>
        public static async Task<bool> UpdateLiveLocation(LocationTrack locationTrack)
        {
            switch (currentCompany.ApiVersion)
            {
                case 7: return await V7UpdateLiveLocation(locationTrack);
                default: return await V6UpdateLiveLocation(locationTrack);
            }
        }

        /// <summary>
        /// Photos are uploaded first while the shipments are still in the list, because the sync
        /// below removes confirmed shipments and UploadPOD only looks at the list. The upload
        /// result is ignored, so a failed upload does not stop the sync.
        /// </summary>
        public static async Task<bool> UpdateRunnerData()
        {
            await UploadPOD();

            switch (currentCompany.ApiVersion)
            {
                case 7: return await V7UpdateRunnerData();
                default: return await V6UpdateRunnerData();
            }
        }
        /// <summary>
        /// Unlike the other wrappers, only 6 and 7 call out; any other ApiVersion returns false
        /// without sending the token.
        /// </summary>
        public static async Task<bool> UpdateTokenFCM()
        {
            switch (currentCompany.ApiVersion)
            {
                case 6: return await V6UpdateTokenFCM();
                case 7: return await V7UpdateTokenFCM();
                default: return false;
            }
        }
        /// <summary>
        /// Only ApiVersion 7 uploads photos; every other version returns true at once.
        /// </summary>
        public static async Task<bool> UploadPOD()
        {
            switch (currentCompany.ApiVersion)
            {
                case 7: return await V7UploadPOD();
                default: return true;
            }
        }


    }
}
