/*
 * One runner's identity, contact and bank fields, a BranchID and a CountryCode, plus two totals:
 * DeliveredCount as an int and CollectdValue as a double. The same type is carried by both
 * RunnerData and DataUpdated, so changing it affects both containers.
 */
namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class RunnerInfo
    {
        public int RunnerID { get; set; }
        public string RunnerName { get; set; }
        public string Code { get; set; }
        public string Telephone1 { get; set; }
        public string Telephone2 { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string Bank { get; set; }
        public string Notes { get; set; }
        public string DisplayName { get; set; }
        public string WebUserName { get; set; }
        public int DeliveredCount { get; set; }
        public double CollectdValue { get; set; }
        public int BranchID { get; set; }
        /// <summary>
        /// CountryCode
        /// </summary>
        public string CountryCode { get; set; }
    }
}
