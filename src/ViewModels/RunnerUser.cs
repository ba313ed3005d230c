using Newtonsoft.Json;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    /// <summary>
    /// V5, V6 and V7 share one shape; each type is kept apart so it can change on its own.
    /// </summary>
    public class V5RunnerUser
    {
        /// <summary>
        /// UserID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// TokenFCM
        /// </summary>
        public string TokenFCM { get; set; }
    }
    /// <summary>
    /// Same fields as V5RunnerUser.
    /// </summary>
    public class V6RunnerUser
    {
        /// <summary>
        /// UserID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// TokenFCM
        /// </summary>
        public string TokenFCM { get; set; }
    }
    /// <summary>
    /// Same fields as V5RunnerUser and V6RunnerUser.
    /// </summary>
    public class V7RunnerUser
    {
        /// <summary>
        /// UserID
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// TokenFCM
        /// </summary>
        public string TokenFCM { get; set; }
    }
}
