/*
 * Json.NET models for a company payload: a branch map marker with images, address, contacts and
 * coordinates, paired with a CompanyInfo object. Every property is marked Required.Always, so
 * deserialisation throws when any of them is absent or null in the JSON instead of leaving a
 * default.
 */
using Newtonsoft.Json;
using Runner.Dispatch.Lannevel.ViewModels;

namespace Runner.Dispatch.Lannevel
{
    /// <summary>
    /// Both members are required, so a payload missing either the marker or the company block fails
    /// as a whole.
    /// </summary>
    public class CompanyFreeInfo
    {
        [JsonProperty("BranchMarker", Required = Required.Always)]
        public BranchMarker BranchMarker { get; set; }

        [JsonProperty("CompanyInfo", Required = Required.Always)]
        public CompanyInfo CompanyInfo { get; set; }
    }

    public class BranchMarker
    {
        [JsonProperty("PinImage", Required = Required.Always)]
        public string PinImage { get; set; }

        [JsonProperty("Header", Required = Required.Always)]
        public string Header { get; set; }

        [JsonProperty("BranchAddress", Required = Required.Always)]
        public string BranchAddress { get; set; }

        [JsonProperty("EmailId", Required = Required.Always)]
        public string EmailId { get; set; }

        [JsonProperty("PhoneNumber", Required = Required.Always)]
        public string PhoneNumber { get; set; }

        [JsonProperty("CloseImage", Required = Required.Always)]
        public string CloseImage { get; set; }

        /// <summary>
        /// Degrees, with their fractions.
        /// </summary>
        [JsonProperty("Latitude", Required = Required.Always)]
        public double Latitude { get; set; }

        [JsonProperty("Longitude", Required = Required.Always)]
        public double Longitude { get; set; }

    }
}
