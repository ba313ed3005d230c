/*
 * Lookup row keyed by ReasonID, with two names, a Code and a WebDesc text.
 */
namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class Reason
    {
        public int ReasonID { get; set; }
        public string fNameA { get; set; }
        public string fName { get; set; }
        public string Code { get; set; }
        public string WebDesc { get; set; }
    }
}
