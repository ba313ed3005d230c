using System;
using Runner.Dispatch.Lannevel.Shared;
using Xamarin.Forms;

[assembly: Dependency(typeof(Runner.Dispatch.Lannevel.Service.LocationService))]
namespace Runner.Dispatch.Lannevel.Service
{
    /// <summary>
    /// Tells the server the runner is ready for orders and tracks the location meanwhile; the
    /// notification is the one the phone shows while the service runs.
    /// </summary>
    public class LocationService : ILocationService
    {
        public async void Start()
        {
            try
            {
                await Main.StartReadyForOrders();
                await TrackLocation.StartListening();
                Main.SendNotification(Main.GetTitle(), Main.GetReadyForOrdersMessage());
            }
            catch (Exception)
            {
            }
        }

        public async void Stop()
        {
            try
            {
                await TrackLocation.StopListening();
                await Main.StopReadyForOrders();
            }
            catch (Exception)
            {
            }
        }
    }
}
