namespace Runner.Dispatch.Lannevel
{
    /// <summary>
    /// The device's notification tray; the platform registers it with DependencyService.
    /// </summary>
    public interface INotification
    {
        void CreateNotification(string title, string message);
    }
}
