/*
 * Holds one client company's connection settings, with the API base address formed from host and
 * path, plus a wrapper around a list of such clients.
 */
using System.Collections.Generic;

namespace Runner.Dispatch.Lannevel
{
    public class Client
    {
        public Client()
        {
            ClientID = 0;
            CompanyName = "";
            APIHost = "";
            APIPath = "";
            // ActiveShipments.CollectdValue returns 0 unless this is at least 5, so a client left
            // at this default reports no collected value.
            ApiVersion = 4;
            ShowLogo = false;
        }

        public int ClientID { get; set; }

        public string CompanyName { get; set; }

        public string APIHost { get; set; }

        public string APIPath { get; set; }

        /// <summary>
        /// Joined with no separator: host "h" and path "/api" give "h/api", so any slash must be
        /// part of one of the two values.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                return APIHost + APIPath;
            }
        }

        public int ApiVersion { get; set; }
        public bool ShowLogo { get; set; }

    }

     public class Clients
     {
        public Clients()
        {
            ClientsList = new List<Client>();
        }
        public List<Client> ClientsList { get; set; }
     }
}
