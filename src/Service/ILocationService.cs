namespace Runner.Dispatch.Lannevel.Service
{
    /// <summary>
    /// The ready-for-orders mode, which MainPage's switch starts and stops.
    /// </summary>
    public interface ILocationService
    {
        void Start();
        void Stop();
    }
}
