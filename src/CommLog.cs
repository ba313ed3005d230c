/*
 * SQLite row model keyed by Serial, which is not auto-incremented, so each insert must supply a
 * distinct Serial.
 */
using System;
using SQLite;


namespace Runner.Dispatch.Lannevel.ViewModels
{

    public class CommLog
    {
        [PrimaryKey]
        public int Serial { get; set; }

        public string AWB { get; set; }

        public int CommTypeID { get; set; }

        public int SMSTemplateID { get; set; }

        public DateTime TransDate { get; set; }

        public string PhoneNumber { get; set; }

        public int RunnerID { get; set; }

        
    }
}
