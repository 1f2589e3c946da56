// Stand-in for Xamarin.Forms' Android platform: Forms.Init installs a headless platform, and
// FormsApplicationActivity.LoadApplication runs the app on it. The platform runs Xamarin.Forms on the
// phone's main thread with a ticker and timers, raises page appearing and disappearing as pages are
// shown, pushed, popped and pushed modally, enables each shown page so its alerts are delivered, hands
// alerts, prompts and action sheets to whoever answers them (the phone's owner or a test), and gives
// every WebView a WebViewRenderer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            IsInitialized = true;
        }
    }

    public class FormsApplicationActivity : global::Android.App.Activity
    {
        public void LoadApplication(Application application)
        {
            HeadlessPlatform.Load(application);
        }
    }

    /// <summary>
    /// An alert, prompt or action sheet waiting for an answer.
    /// </summary>
    public class AlertRequest
    {
        private readonly Action<string> Answer;

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public bool IsPrompt { get; }
        public IReadOnlyList<string> Buttons { get; }

        internal AlertRequest(string title, string message, string accept, string cancel, bool isPrompt, IEnumerable<string> buttons, Action<string> answer)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            IsPrompt = isPrompt;
            Buttons = buttons?.ToList() ?? new List<string>();
            Answer = answer;
        }

        /// <summary>
        /// Accepts an alert, enters text into a prompt, or picks the action sheet button of that
        /// name; null cancels.
        /// </summary>
        public void Respond(string answer)
        {
            HeadlessPlatform.Remove(this);
            global::Android.OS.Looper.MainLooper.Post(() => Answer(answer));
        }
    }

    /// <summary>
    /// The app on the headless platform, for the phone's screen and for tests.
    /// </summary>
    public static class HeadlessPlatform
    {
        private static readonly List<AlertRequest> Alerts = new List<AlertRequest>();
        private static readonly ConditionalWeakTable<Element, object> Attached = new ConditionalWeakTable<Element, object>();

        public static Application App { get; private set; }

        /// <summary>
        /// Raised when an alert waits for an answer.
        /// </summary>
        public static event Action<AlertRequest> AlertShown;

        /// <summary>
        /// Addresses handed to the system, such as mail or phone links.
        /// </summary>
        public static event Action<Uri> UriOpened;

        public static IReadOnlyList<AlertRequest> PendingAlerts
        {
            get { lock (Alerts) return Alerts.ToList(); }
        }

        public static void Load(Application application)
        {
            if (App != null)
            {
                // Only the application on the screen shows alerts.
                MessagingCenter.Unsubscribe<Page, AlertArguments>(App, "Xamarin.SendAlert");
                MessagingCenter.Unsubscribe<Page, PromptArguments>(App, "Xamarin.SendPrompt");
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(App, "Xamarin.ShowActionSheet");
            }
            App = application;
            application.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Disappear(application.MainPage);
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(application.MainPage);
            };
            application.DescendantAdded += (sender, e) => Attach(e.Element);
            application.ModalPushing += (sender, e) => Disappear(TopPage());
            application.ModalPushed += (sender, e) => Show(e.Modal);
            application.ModalPopped += (sender, e) =>
            {
                Disappear(e.Modal);
                Appear(TopPage());
            };
            MessagingCenter.Subscribe<Page, AlertArguments>(application, "Xamarin.SendAlert", (page, args) =>
                Add(new AlertRequest(args.Title, args.Message, args.Accept, args.Cancel, false, null, answer => args.SetResult(answer != null))));
            MessagingCenter.Subscribe<Page, PromptArguments>(application, "Xamarin.SendPrompt", (page, args) =>
                Add(new AlertRequest(args.Title, args.Message, args.Accept, args.Cancel, true, null, answer => args.SetResult(answer))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(application, "Xamarin.ShowActionSheet", (page, args) =>
                Add(new AlertRequest(args.Title, null, null, args.Cancel, false, args.Buttons, answer => args.SetResult(answer ?? args.Cancel))));
            if (application.MainPage != null)
                Show(application.MainPage);
            application.SendStart();
        }

        /// <summary>
        /// The page on top: the last modal page, or the main page.
        /// </summary>
        public static Page TopPage()
        {
            var modals = App?.NavigationProxy.ModalStack;
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : App?.MainPage;
        }

        /// <summary>
        /// What the system back button does: the top modal page handles it or is closed, otherwise
        /// the main page handles it; when nothing does, the app leaves the screen.
        /// </summary>
        public static void BackButton()
        {
            var modals = App.NavigationProxy.ModalStack;
            if (modals.Count > 0)
            {
                var top = modals[modals.Count - 1];
                if (!top.SendBackButtonPressed())
                    App.NavigationProxy.PopModalAsync();
            }
            else if (App.MainPage?.SendBackButtonPressed() != true)
            {
                App.SendSleep();
            }
        }

        internal static void Remove(AlertRequest alert)
        {
            lock (Alerts)
                Alerts.Remove(alert);
        }

        internal static void OpenUri(Uri uri) => UriOpened?.Invoke(uri);

        private static void Add(AlertRequest alert)
        {
            lock (Alerts)
                Alerts.Add(alert);
            AlertShown?.Invoke(alert);
        }

        private static void Show(Page page)
        {
            Attach(page);
            Appear(page);
        }

        private static void Appear(Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            if (page is MasterDetailPage masterDetail)
            {
                Appear(masterDetail.Master);
                Appear(masterDetail.Detail);
            }
            else if (page is NavigationPage navigation)
            {
                Appear(navigation.CurrentPage);
            }
        }

        private static void Disappear(Page page)
        {
            if (page == null)
                return;
            page.SendDisappearing();
            if (page is MasterDetailPage masterDetail)
            {
                Disappear(masterDetail.Master);
                Disappear(masterDetail.Detail);
            }
            else if (page is NavigationPage navigation)
            {
                Disappear(navigation.CurrentPage);
            }
        }

        /// <summary>
        /// Gives an element and everything under it what a renderer would: pages are enabled,
        /// navigation pages report their pushes and pops, and web views get a renderer.
        /// </summary>
        private static void Attach(Element element)
        {
            if (element == null)
                return;
            if (!Attached.TryGetValue(element, out _))
            {
                Attached.Add(element, null);
                switch (element)
                {
                    case NavigationPage navigation:
                        navigation.Pushed += (sender, e) =>
                        {
                            var stack = navigation.Navigation.NavigationStack;
                            if (stack.Count > 1)
                                Disappear(stack[stack.Count - 2]);
                            Show(e.Page);
                        };
                        navigation.Popped += (sender, e) =>
                        {
                            Disappear(e.Page);
                            Appear(navigation.CurrentPage);
                        };
                        navigation.PoppedToRoot += (sender, e) => Appear(navigation.CurrentPage);
                        break;
                    case WebView webView:
                        WebViewRenderer.Attach(webView);
                        break;
                }
            }
            if (element is Page page)
                page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Attach(child);
        }
    }

    internal class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light in this stub, whatever the system's night mode, unlike
        /// Xamarin.Forms on Android, which reads the device's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// This stub throws NotSupportedException here, unlike Xamarin.Forms on Android, which
        /// returns the application's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("This phone keeps no isolated storage.");

        public void OpenUriAction(Uri uri) => HeadlessPlatform.OpenUri(uri);

        /// <summary>
        /// Calls back on the main thread at each interval until the callback answers false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => global::Android.App.Application.Quit(0);

        /// <summary>
        /// Every view measures 100 by 40 in this stub, whatever its content or constraints, unlike
        /// Xamarin.Forms on Android, which measures the view's native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
    }

    internal class HeadlessTicker : Ticker
    {
        private Timer Timer;

        protected override void EnableTimer()
        {
            // Animation signals come from a thread timer every 16 ms and are posted to the main
            // looper in this stub, unlike Xamarin.Forms on Android, which ties them to the
            // display's frames.
            Timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            Timer?.Dispose();
            Timer = null;
        }
    }

    internal class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen sizes and the scaling factor are fixed in this stub, unlike Xamarin.Forms on
        /// Android, which reads them from the device's display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal class HeadlessSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary is returned in this stub, unlike Xamarin.Forms on Android, which
        /// fills it with the system's text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
