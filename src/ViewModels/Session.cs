using SQLite;
using System;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    /// <summary>
    /// Sign-in session saved locally, keyed by SessionID.
    /// </summary>
    public class Session
    {
        [PrimaryKey]
        public int SessionID { get; set; }
        public int UserID { get; set; }
        public int RunnerID { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime LastActionTime { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Token and password are kept in the device's secure storage, not in the local table.
        /// </summary>
        [Ignore]
        public string AccessToken { get; set; }
        [Ignore]
        public string Password { get; set; }
        public string Username { get; set; }
        public string RunnerName { get; set; }
    }
}
