/*
 * Generic reply shape. A new one has Success false, ID 0, Message as an empty string rather than
 * null, and null Data and Summary.
 */
namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class GeneralResponse
    {
        public GeneralResponse()
        {
            ID = 0;
            Message = "";
        }
        public bool Success { get; set; }
        public int ID { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public object Summary { get; set; }
    }
}
