// Stand-in for Plugin.Messaging (Xam.Plugins.Messaging, which no registry serves): each call
// prints one line with what the phone would do.
using System;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static Messaging Current { get; } = new Messaging();
    }

    public class Messaging
    {
        public SmsTask SmsMessenger { get; } = new SmsTask();
        public PhoneCallTask PhoneDialer { get; } = new PhoneCallTask();
    }

    public class SmsTask
    {
        public bool CanSendSms => true;
        /// <summary>A phone that cannot send in the background only opens the compose screen.</summary>
        public bool CanSendSmsInBackground { get; set; } = true;

        public void SendSms(string recipient, string message)
        {
            Console.WriteLine($"[phone] SMS compose to {recipient}: {message}");
        }

        public void SendSmsInBackground(string recipient, string message)
        {
            Console.WriteLine($"[phone] SMS sent to {recipient}: {message}");
        }
    }

    public class PhoneCallTask
    {
        public bool CanMakePhoneCall => true;

        public void MakePhoneCall(string number)
        {
            Console.WriteLine($"[phone] calling {number}");
        }
    }
}
