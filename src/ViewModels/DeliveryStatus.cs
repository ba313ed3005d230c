/*
 * Lookup row pairing a StatusID with two names, fName and fNameA.
 */
using Xamarin.Forms;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class DeliveryStatus
    {
        public int StatusID { get; set; }
        public string fNameA { get; set; }
        public string fName { get; set; }
    }
}
