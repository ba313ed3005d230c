/*
 * Lookup row pairing a StatusID with two names, fName and fNameA.
 */
namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class PickupStatus
    {

        public int StatusID { get; set; }
        public string fNameA { get; set; }
        public string fName { get; set; }
    }
}
