// Stand-in for the phone's Xamarin.Forms platform (no Android or iOS here): it sets the
// platform services, the system resources, the Application.Properties store and the
// notification tray, runs the app on one UI thread, shows pages as a platform does (Appearing,
// IsPlatformEnabled), answers alerts, and sends the user's touches to the controls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Runner.Dispatch.Lannevel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Runner.Dispatch.Lannevel.Host
{
    public class HeadlessPlatform : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        Thread uiThread;
        int running;
        Page shown;
        bool? nextAnswer;

        public static string DataFolder => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        /// <summary>Every alert the app showed, as "title | message".</summary>
        public List<string> Alerts { get; } = new List<string>();

        /// <summary>Called with each alert's text as it shows.</summary>
        public Action<string> AlertShown { get; set; }

        public App App { get; private set; }

        /// <summary>
        /// Makes the calling thread the UI thread and sets Xamarin.Forms up on it.
        /// </summary>
        public HeadlessPlatform()
        {
            Attach();
            Directory.CreateDirectory(DataFolder);
            Device.PlatformServices = new PlatformServices(this);
            Device.Info = new ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            DependencyService.Register<INotification, Notification>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
        }

        /// <summary>
        /// Makes the calling thread the UI thread.
        /// </summary>
        public void Attach()
        {
            uiThread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        /// <summary>
        /// The phone starts the app: creates it, sends start and shows its page.
        /// </summary>
        public App Start()
        {
            Attach();
            App = new App();
            App.SendStart();
            RunUntilIdle();
            return App;
        }

        /// <summary>
        /// The phone puts the app away: sleep, then the properties are saved.
        /// </summary>
        public void Sleep()
        {
            App.SendSleep();
            App.SavePropertiesAsync().Wait();
            RunUntilIdle();
        }

        void OnAlert(Page page, AlertArguments alert)
        {
            bool answer = alert.Accept != null && (nextAnswer ?? true);
            nextAnswer = null;
            string text = alert.Title + " | " + alert.Message;
            Alerts.Add(text);
            AlertShown?.Invoke($"ALERT {text} [{string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}] -> {(answer ? alert.Accept : alert.Cancel)}");
            alert.SetResult(answer);
        }

        /// <summary>The next alert is answered with its accept (true) or cancel (false) button.</summary>
        public void AnswerNext(bool accept) => nextAnswer = accept;

        #region UI thread

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == uiThread)
                d(state);
            else
                throw new InvalidOperationException("Send from another thread");
        }

        public override void OperationStarted() => Interlocked.Increment(ref running);

        public override void OperationCompleted() => Interlocked.Decrement(ref running);

        public override SynchronizationContext CreateCopy() => this;

        public bool IsUiThread => Thread.CurrentThread == uiThread;

        /// <summary>
        /// Runs the app's queued work until its handlers are done (no async handler running and
        /// nothing queued for a moment), for at most the given time. An exception that escapes a
        /// handler comes out of here, as it would end the app on a phone.
        /// </summary>
        public void RunUntilIdle(double maxSeconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(maxSeconds);
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < deadline)
            {
                if (queue.TryTake(out var item, 20))
                {
                    item.callback(item.state);
                    quietSince = DateTime.UtcNow;
                    continue;
                }
                Present();
                if (queue.Count == 0 && Volatile.Read(ref running) <= 0 && (DateTime.UtcNow - quietSince).TotalMilliseconds > 150)
                    return;
            }
        }

        /// <summary>Runs the app's work for the given time, as the phone would while the user waits.</summary>
        public void Wait(double seconds)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < deadline)
            {
                if (queue.TryTake(out var item, 20))
                    item.callback(item.state);
                else
                    Present();
            }
            RunUntilIdle();
        }

        #endregion

        #region Screen

        /// <summary>The page on top: the last modal page, else the main page.</summary>
        public Page TopPage
        {
            get
            {
                var main = Application.Current?.MainPage;
                return main?.Navigation.ModalStack.LastOrDefault() ?? main;
            }
        }

        /// <summary>
        /// Shows the page on top as a platform does when it changes: the old one disappears, the
        /// new one is enabled for alerts and appears.
        /// </summary>
        void Present()
        {
            var main = Application.Current?.MainPage;
            if (main != null)
                main.IsPlatformEnabled = true;
            var top = TopPage;
            if (top == null || top == shown)
                return;
            var old = shown;
            shown = top;
            ((IPageController)old)?.SendDisappearing();
            top.IsPlatformEnabled = true;
            ((IPageController)top).SendAppearing();
        }

        /// <summary>
        /// The control that the page on top holds in its field of that name.
        /// </summary>
        public T Find<T>(string name) where T : class
        {
            var page = TopPage;
            for (var type = page.GetType(); type != null && type != typeof(Page); type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(page) as T ?? throw new ArgumentException($"{name} is not a {typeof(T).Name}");
            }
            throw new ArgumentException($"{page.GetType().Name} has no control {name}");
        }

        /// <summary>The named controls of the page on top, in the order the page declares them.</summary>
        public IEnumerable<(string name, Element control)> NamedControls()
        {
            var page = TopPage;
            var types = new List<Type>();
            for (var type = page.GetType(); type != null && type != typeof(Page); type = type.BaseType)
                types.Insert(0, type);
            foreach (var type in types)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (field.GetValue(page) is Element element && !(element is Page))
                        yield return (field.Name, element);
        }

        #endregion

        #region Touches

        public void Type(string name, string text)
        {
            switch (Find<Element>(name))
            {
                case InputView input: input.Text = text; break;
                default: throw new ArgumentException($"{name} takes no text");
            }
        }

        public void Enter(string name)
        {
            switch (Find<Element>(name))
            {
                case Entry entry: entry.SendCompleted(); break;
                case SearchBar search: search.OnSearchButtonPressed(); break;
                default: throw new ArgumentException($"{name} has no Return key");
            }
        }

        public void Tap(string name)
        {
            switch (Find<Element>(name))
            {
                case Button button: button.SendClicked(); break;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    break;
                default: throw new ArgumentException($"{name} cannot be tapped");
            }
        }

        public void Pick(string name, int index) => Find<Picker>(name).SelectedIndex = index;

        public void Toggle(string name)
        {
            var toggle = Find<Switch>(name);
            toggle.IsToggled = !toggle.IsToggled;
        }

        public Cell Row(string list, int index)
        {
            var rows = Find<ListView>(list).TemplatedItems;
            if (index < 0 || index >= rows.Count)
                throw new ArgumentException($"{list} has no row {index}");
            return rows[index];
        }

        /// <summary>The user taps row N of a list.</summary>
        public void Select(string list, int index) => Find<ListView>(list).NotifyRowTapped(index, Row(list, index));

        /// <summary>The user taps the button in row N of a list.</summary>
        public void RowTap(string list, int index)
        {
            var button = Descendants(((ViewCell)Row(list, index)).View).OfType<Button>().FirstOrDefault()
                ?? throw new ArgumentException($"row {index} of {list} has no button");
            button.SendClicked();
        }

        /// <summary>The user pulls the list down to refresh it.</summary>
        public void Refresh(string list)
        {
            var listView = Find<ListView>(list);
            listView.IsRefreshing = true;
            listView.SendRefreshing();
        }

        public void Tab(int index)
        {
            var tabs = TopPage as TabbedPage ?? throw new ArgumentException("this page has no tabs");
            tabs.CurrentPage = tabs.Children[index];
        }

        /// <summary>
        /// The back button: the page may handle it; otherwise a modal page closes, and at the main
        /// page the phone leaves the app (false).
        /// </summary>
        public bool Back()
        {
            var page = TopPage;
            if (page.SendBackButtonPressed())
                return true;
            if (page == Application.Current.MainPage)
                return false;
            page.Navigation.PopModalAsync();
            return true;
        }

        public static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in Descendants(child))
                    yield return descendant;
        }

        #endregion

        class PlatformServices : IPlatformServices
        {
            readonly HeadlessPlatform platform;

            public PlatformServices(HeadlessPlatform platform) => this.platform = platform;

            public bool IsInvokeRequired => !platform.IsUiThread;
            public string RuntimePlatform => "Android";
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => platform.Post(_ => action(), null);
            public Ticker CreateTicker() => new NoTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
            public string GetMD5Hash(string input) => GetHash(input);
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
                => size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 18, _ => 14 };

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => platform.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Console.WriteLine($"[phone] open {uri}");
            public void QuitApplication() { }
        }

        class NoTicker : Ticker
        {
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        class ScreenInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties, kept in a file in the app's data folder.</summary>
        class PropertiesStore : IDeserializer
        {
            static string FilePath => Path.Combine(DataFolder, "Properties.json");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> properties = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, object>();
                return Task.FromResult(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
                return Task.CompletedTask;
            }
        }

        /// <summary>The notification tray: prints what the phone would show.</summary>
        class Notification : INotification
        {
            public void CreateNotification(string title, string message) => Console.WriteLine($"[notification] {title}: {message}");
        }
    }
}
