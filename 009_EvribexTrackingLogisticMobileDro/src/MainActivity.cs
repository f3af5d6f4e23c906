/*
 * Starts the Android app. After Xamarin.Forms is initialized and the activity registered as the
 * current one, a service collection gets the shared services plus the Android implementations and
 * is built into a provider. That provider is handed to Xamarin.Forms's DependencyResolver and to
 * the common Services locator, then every registered hosted service is started, and only then is
 * the App resolved and loaded. The order matters: the provider must exist before the resolver and
 * hosted services use it, and the hosted services have started before the UI appears.
 */
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Common.Services;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Extensions;
using Evribex.Tracking.Logistic.Mobile.Droid.Printer;
using Evribex.Tracking.Logistic.Mobile.Droid.Scanner;
using Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Scanner;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Internals;

namespace Evribex.Tracking.Logistic.Mobile.Droid
{
    /// <summary>
    /// The app's Android activity: builds the service container with the platform's services, hands it to
    /// Xamarin.Forms, starts the background services and loads the app.
    /// </summary>
    [Activity(Label = "Evribex", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public ServiceProvider Services { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;

            var services = new ServiceCollection();
            services.AddLogging(builder => builder.AddSerilog());
            services.AddCommonServices();
            // The activity itself is registered so the Android services built below can finish it
            // or start intents from it.
            services.AddSingleton<Activity>(this);
            services.AddSingleton<IDeviceInfo, AndroidDeviceInfo>();
            services.AddSingleton<IRestarter, Restarter>();
            // Built lazily on first resolution, with the scanner already initialized and connected
            // before the manager is returned.
            services.AddSingleton<IScannerManager>(sp =>
            {
                var manager = new AndroidScannerManager(sp.GetRequiredService<ILoggerFactory>(), this,
                    sp.GetRequiredService<IScannerUserNotification>(), sp.GetRequiredService<IScannerInit>(), sp.GetRequiredService<IRestarter>(),
                    sp.GetRequiredService<INavigationService>());
                // The scanner the settings name (the first engine the device offers until one is chosen).
                string engine = sp.GetRequiredService<IAppSettingsManager>().Value("ScannerDecoder",
                    sp.GetRequiredService<IScannerInfo>().GetAvailableScanEngines().First().Key.ToString());
                // Connected as the app's own engine switch does (MenuViewModel.SwitchToImagerDecoder).
                manager.InitializeScanner(engine.ToEnum<ScannerType>()).Connect();
                return manager;
            });
            // Transient, so each resolution returns the manager's scanner at that moment and
            // follows a switch of engine.
            services.AddTransient(sp => sp.GetRequiredService<IScannerManager>().CurrentScanner);
            services.AddSingleton<IMemoryService, MemoryService>();
            services.AddSingleton<IGeolocator, Geolocator>();
            services.AddSingleton<IFormsInteractionService, FormsInteractionService>();
            services.AddSingleton<IRootDetectionService, RootDetectionService>();
            services.AddSingleton<IDeviceSettingsService, DeviceSettingsService>();
            services.AddSingleton<IPrinterService, AndroidPrinterManager>();
            Services = services.BuildServiceProvider();

            // From here on Xamarin.Forms creates the types it resolves through this container.
            DependencyResolver.ResolveUsing(type => Services.GetService(type));
            Common.Services.Services.InitializeProvider(Services);
            // Each hosted service is started synchronously and without cancellation, so OnCreate
            // blocks until every StartAsync has completed.
            foreach (IHostedService hostedService in Services.GetServices<IHostedService>())
                hostedService.StartAsync(CancellationToken.None).GetAwaiter().GetResult();

            // The App is resolved last, once the container, resolver and hosted services are in
            // place.
            LoadApplication(Services.GetRequiredService<App>());
        }
    }
}
