/*
 * Bundles the lookup lists, shipments, pickups, SMS templates and a RunnerInfo into one object. It
 * has no access modifier, so the class is internal and only this assembly can use it.
 */
using System.Collections.Generic;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    class RunnerData
    {


        public List<DeliveryStatus> DeliveryStatuses { get; set; }
        public List<Reason> Reasons { get; set; }
        public List<Link> Links { get; set; }
        public List<Setting> Settings { get; set; }
        public List<Recipient> Recipients { get; set; }
        public List<PickupStatus> PickupStatuses { get; set; }
        public List<Shipment> Shipments { get; set; }
        public List<Pickup> Pickups { get; set; }
        public RunnerInfo RunnerInfo { get; set; }
        public List<SMSTemplate> SMSTemplates { get; set; }

    }
}
