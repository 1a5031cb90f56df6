// Stand-in for the phone's Xamarin.Forms platform (no Android and no renderer here): the platform
// services, the toasts (printed), the page alerts (answered from the next input line) and the
// fleet API address. The text screen (Program.cs) and the tests start the app through Start.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using TalvaTia;
using TalvaTia.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class Platform
    {
        static Platform()
        {
            Device.PlatformServices = new Services();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<iMessage, Toast>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Platform), Page.AlertSignalName, Answer);
            string url = Environment.GetEnvironmentVariable("FLEET_API_URL");
            if (!string.IsNullOrEmpty(url))
                WebApi.StrApiBaseUrl = url;
        }

        public static App Start() => new App();

        /// <summary>The page the user sees: the top popup, else the navigation's current page.</summary>
        public static Page Shown(Application app)
        {
            Page page = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? ((NavigationPage)app.MainPage).CurrentPage;
            page.IsPlatformEnabled = true;
            return page;
        }

        /// <summary>Types or picks text, or else taps, as the platform's controls do.</summary>
        public static void Use(Element element, string text = null)
        {
            switch (element)
            {
                case Entry entry when text != null: entry.Text = text; break;
                case Entry entry: ((IEntryController)entry).SendCompleted(); break;
                case Picker picker: picker.SelectedIndex = picker.Items.IndexOf(text); break;
                case Button button: ((IButtonController)button).SendClicked(); break;
                case ToolbarItem item: ((IMenuItemController)item).Activate(); break;
                case Xamarin.Forms.View view:
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                        tap.SendTapped(view);
                    break;
            }
            SpinWait.SpinUntil(() => PopupNavigation.Instance.PopupStack.Count == 0, TimeSpan.FromSeconds(30));
        }

        static void Answer(Page page, AlertArguments alert)
        {
            Console.WriteLine($"alert: {alert.Title}: {alert.Message} [{string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}] (y accepts)");
            alert.SetResult(Console.ReadLine()?.Trim() == "y");
        }

        class Services : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
            public string RuntimePlatform => "Phone";
            /// <summary>
            /// Runs the action at once on the calling thread, where Xamarin.Forms platforms post it
            /// to the UI thread instead.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            /// <summary>
            /// Returns null, where Xamarin.Forms platforms return a ticker that drives animations.
            /// </summary>
            public Ticker CreateTicker() => null;
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => input;
            /// <summary>
            /// Returns the input unchanged, where Xamarin.Forms platforms return its MD5 hash as
            /// text.
            /// </summary>
            public string GetMD5Hash(string input) => input;
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult(Stream.Null);
            public IIsolatedStorageFile GetUserStoreForApplication() => null;
            public void OpenUriAction(Uri uri) { }
            public void QuitApplication() => Environment.Exit(0);
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                // The callback runs on a thread-pool timer thread, not on the UI thread as it does
                // on Xamarin.Forms platforms.
                timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
            }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }

    /// <summary>The platform's toasts: printed, the last one kept for the tests.</summary>
    public class Toast : iMessage
    {
        public static string Last;

        public void LongTime(string Message) => Show(Message);
        public void ShortTime(string Message) => Show(Message);

        static void Show(string message)
        {
            Last = message;
            Console.WriteLine("toast: " + message);
        }
    }
}
