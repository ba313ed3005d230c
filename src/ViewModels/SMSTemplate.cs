/*
 * Template row pairing an SMSTemplateID with two names, fName and fNameA.
 */
namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class SMSTemplate
    {
        public int SMSTemplateID { get; set; }
        public string fName { get; set; }
        public string fNameA { get; set; }
    }
}
