// Stand-in for the Xamarin.Essentials members the app calls: the served package holds only a
// reference build that throws for them. Dialer, SMS, launcher and browser print one line with
// what the phone would do; Preferences and SecureStorage are kept in files in the app's data
// folder; permissions are granted; the media picker returns the picture the host queued with
// `photo PATH`.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : Exception
    {
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        public class LocationAlways
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : new()
            => Task.FromResult(PermissionStatus.Granted);

        /// <summary>
        /// RequestAsync never shows a prompt here, while Xamarin.Essentials asks the user and can
        /// yield Denied.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : new()
            => Task.FromResult(PermissionStatus.Granted);
    }

    /// <summary>Keys and values kept in one file of the app's data folder.</summary>
    class KeyValueFile
    {
        readonly object gate = new object();
        readonly string fileName;

        public KeyValueFile(string fileName) => this.fileName = fileName;

        string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);

        Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return File.ReadAllLines(FilePath)
                .Select(line => line.Split(new[] { '\t' }, 2))
                .Where(parts => parts.Length == 2)
                .ToDictionary(parts => parts[0], parts => parts[1]);
        }

        public string Get(string key)
        {
            lock (gate)
                return Load().TryGetValue(key, out string value) ? value : null;
        }

        public void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, values.Select(pair => pair.Key + "\t" + pair.Value));
            }
        }

        public void Clear()
        {
            lock (gate)
                File.Delete(FilePath);
        }
    }

    public static class Preferences
    {
        static readonly KeyValueFile Store = new KeyValueFile("Preferences.txt");

        public static bool Get(string key, bool defaultValue)
            => bool.TryParse(Store.Get(key), out bool stored) ? stored : defaultValue;

        public static void Set(string key, bool value) => Store.Set(key, value.ToString());
    }

    /// <summary>
    /// The phone keeps these values in its keystore; here they are kept in a file of their own,
    /// apart from the app's database.
    /// </summary>
    public static class SecureStorage
    {
        static readonly KeyValueFile Store = new KeyValueFile("SecureStorage.txt");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static void RemoveAll() => Store.Clear();
    }

    public static class VersionTracking
    {
        /// <summary>
        /// Xamarin.Essentials reads this from the installed app package, while this stub takes the
        /// first three parts of the app assembly's version.
        /// </summary>
        public static string CurrentVersion => Assembly.Load("Runner.Dispatch.Lannevel").GetName().Version.ToString(3);
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// No number check here, while Xamarin.Essentials throws for a null or blank number.
        /// </summary>
        public static void Open(string number)
        {
            Console.WriteLine($"[phone] dialer open with {number}");
        }
    }

    public class SmsMessage
    {
        public string Body { get; set; }
        public List<string> Recipients { get; set; } = new List<string>();
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            Console.WriteLine($"[phone] SMS compose to {string.Join(",", message.Recipients)}: {message.Body}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[phone] open {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.AbsoluteUri);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        /// <summary>
        /// The launch mode is ignored here, while Xamarin.Essentials uses it to choose an in-app or
        /// an external browser.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"[phone] browser {uri}");
            return Task.CompletedTask;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        public static ConcurrentQueue<string> QueuedPhotos { get; } = new ConcurrentQueue<string>();

        public static Task<FileResult> CapturePhotoAsync() => Next();

        public static Task<FileResult> PickPhotoAsync() => Next();

        /// <summary>
        /// An empty queue gives null, as a cancelled pick does in Xamarin.Essentials.
        /// </summary>
        static Task<FileResult> Next()
            => Task.FromResult(QueuedPhotos.TryDequeue(out string path) ? new FileResult(path) : null);
    }
}
