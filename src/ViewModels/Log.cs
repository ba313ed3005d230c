/*
 * A log entry with a title, body and time. LogType has one member, Error, which is also its
 * default value 0, so a new Log reports Error.
 */
using System;
using System.Runtime.CompilerServices;

namespace Runner.Dispatch.Lannevel.ViewModels
{
    public class Log 
    {
        public string Title { get; set;}
        public string Body { get; set; }
        public DateTime Time { get; set; }
        public LogType LogType { get; set; }
        
    }

    public enum LogType
    {
        Error
    }
}
