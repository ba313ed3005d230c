/*
 * Lookup row keyed by RecipientID, with two names and a WebDesc text.
 */
namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class Recipient
    {
        public int RecipientID { get; set; }
        public string fNameA { get; set; }
        public string fName { get; set; }
        public string WebDesc { get; set; }
    }
}
