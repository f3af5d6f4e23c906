// Stand-in for Xamarin.Forms.Platform.Android's Forms class: puts Xamarin.Forms' platform services in place on this machine.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        /// <summary>
        /// Raised when the app asks to quit.
        /// </summary>
        public static event EventHandler QuitRequested;

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;

            Device.PlatformServices = new PlatformServices(Dispatcher.Main);
            // Device.Info gets a fixed 720 by 1280 pixel screen with a scaling factor of 2 in this
            // stub, unlike Xamarin.Forms on Android, which reads the sizes and density from the
            // device's display.
            Device.Info = new ScreenInfo();
            // The idiom is always Phone here, whereas Xamarin.Forms on Android picks Phone or
            // Tablet from the screen's size.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(Array.Empty<string>());
            Ticker.SetDefault(new DispatcherTicker());
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            IsInitialized = true;
        }

        internal static void Quit() => QuitRequested?.Invoke(null, EventArgs.Empty);

        private sealed class ScreenInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(720, 1280);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 2;
        }

        private sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private sealed class DispatcherTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer() =>
                timer ??= new Timer(_ => Dispatcher.Main.Post(() => SendSignals(Environment.TickCount64)), null, 16, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private sealed class PlatformServices : IPlatformServices
        {
            private readonly Dispatcher dispatcher;

            public PlatformServices(Dispatcher dispatcher) => this.dispatcher = dispatcher;

            public bool IsInvokeRequired => !dispatcher.IsCurrent;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always Light in this stub; Xamarin.Forms on Android reads the night mode from the
            /// current configuration.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => dispatcher.Post(action);

            public Ticker CreateTicker() => new DispatcherTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small or NamedSize.Caption => 12,
                NamedSize.Medium or NamedSize.Body => 16,
                NamedSize.Large => 20,
                NamedSize.Subtitle => 18,
                NamedSize.Title or NamedSize.Header => 24,
                _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using var client = new HttpClient();
                var response = await client.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken));
            }

            /// <summary>
            /// Throws here, where Xamarin.Forms on Android returns an isolated store for the app.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this machine");

            /// <summary>
            /// Only writes the link to the console in this stub; Xamarin.Forms on Android starts an
            /// activity to view it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => dispatcher.Post(() =>
                {
                    if (!callback()) timer.Dispose();
                }), null, interval, interval);
            }

            public void QuitApplication() => Quit();

            /// <summary>
            /// Always a zero size in this stub, whereas Xamarin.Forms on Android measures the view
            /// through its renderer.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }
    }

    /// <summary>
    /// The app's main thread: runs posted actions one at a time, and continuations of awaits made on it.
    /// </summary>
    public sealed class Dispatcher : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public static Dispatcher Main { get; } = new Dispatcher();

        private Dispatcher()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>
        /// Raised on the main thread when a posted action throws; the thread goes on.
        /// </summary>
        public event EventHandler<Exception> UnhandledException;

        public void Post(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state)).GetAwaiter().GetResult();

        /// <summary>
        /// Runs the function on the main thread and hands back its result.
        /// </summary>
        public Task<T> Invoke<T>(Func<T> function)
        {
            if (IsCurrent) return Task.FromResult(function());
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public Task Invoke(Action action) => Invoke(() => { action(); return true; });

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    if (UnhandledException == null) Console.Error.WriteLine(e);
                    UnhandledException?.Invoke(this, e);
                }
            }
        }
    }
}
