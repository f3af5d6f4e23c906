/*
 * Sets up process-wide logging and crash reporting once the container is built. InitializeProvider
 * stores the provider and resolves the storage, memory and device services. It then builds a
 * Serilog logger that writes to a rolling file, App Center crashes and Sentry, initialises the
 * Sentry Xamarin SDK and tags its scope with the device identity. Events buffered in the in-memory
 * sink are replayed into the new logger, and global handlers send unobserved task and unhandled
 * domain exceptions to the log. GetDeviceInfo updates the static device id and code that the
 * DeviceInfo enricher reads.
 */
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Sentry;
using Serilog;
using Serilog.Events;
using Serilog.Sink.AppCenter;
using Serilog.Sinks.InMemory;
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Evribex.Tracking.Logistic.Mobile.Common.Services;

public static class Services
{
    private static IServiceProvider serviceProvider;
        
    public static IServiceProvider InitializeProvider(IServiceProvider provider)
    {
        // These are process-wide HTTP settings: at most 8 concurrent connections per endpoint, and
        // request bodies are sent without waiting for a 100-continue reply.
        ServicePointManager.DefaultConnectionLimit = 8;
        ServicePointManager.Expect100Continue = false;
        // Keeps up to 128 patterns used by static Regex methods cached, instead of the default 15.
        Regex.CacheSize = 128;

        serviceProvider = provider;

        var storageManager = serviceProvider.GetRequiredService<IStorageService>();
        var deviceMemoryService = serviceProvider.GetRequiredService<IMemoryService>();
            
        var isIOs = DeviceInfo.Platform == DevicePlatform.iOS;
            
        var deviceInfo = serviceProvider.GetRequiredService<IDeviceInfo>();
        var appVersion = deviceInfo.PackageVersion;

        // The result is discarded; the call only forces the application context singleton to be
        // constructed before logging starts.
        serviceProvider.GetRequiredService<IApplicationContext>();

        // The rolling file sink inserts the period (and a sequence number when a file fills)
        // before the extension, so "Session_" is followed by the date.
        var file = Path.Combine(storageManager.GetLogsFolderPath(), "Session_.txt");
            
        // 10485760 bytes is 10 MiB; when a file reaches it, a new file is started, and only the 30
        // most recent files are kept. Sources under "Microsoft" log only Warning and above.
        Log.Logger = new LoggerConfiguration()
            .Enrich.WithDynamicProperty("MemoryUsage", () => deviceMemoryService.RenderMemoryInfo(), minLevel: LogEventLevel.Debug)
            .Enrich.WithDynamicProperty("DeviceType", () => deviceInfo.GetDeviceType())
            .Enrich.WithDynamicProperty("DeviceOS", () => deviceInfo.OSVersionDetails())
            .Enrich.WithDynamicProperty("DeviceInfo", () => MainThread.IsMainThread ? $"{Environment.NewLine}DeviceId:{deviceId} DeviceCode:{deviceCode}" : "", minLevel: LogEventLevel.Warning)
            .Enrich.WithProperty("AppVersion", appVersion)
            .MinimumLevel.Information()
            .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
            .WriteTo.File(file, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] [v{AppVersion}] {Message:lj}{DeviceInfo}{NewLine}{MemoryUsage}{Exception}{NewLine}", fileSizeLimitBytes: 10485760, rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, retainedFileCountLimit: 30)
            .WriteTo.AppCenterSink(null, LogEventLevel.Warning, AppCenterTarget.Crashes)
            .WriteTo.Sentry(o =>
            {
                // Keeps Sentry's own release value when the package version is null.
                o.Release = appVersion ?? o.Release;
                o.AttachStacktrace = true;
                o.ReportAssembliesMode = Sentry.ReportAssembliesMode.None;
                    
                o.MinimumBreadcrumbLevel = LogEventLevel.Information;
                // Information and above become breadcrumbs attached to later events, and only
                // Error and Fatal are sent as Sentry events.
                o.MinimumEventLevel = LogEventLevel.Error;
                o.Dsn = isIOs ? "https://IOS_DSN_PUBLIC_KEY@o0.ingest.sentry.io/0" : "https://ANDROID_DSN_PUBLIC_KEY@o0.ingest.sentry.io/0";
                o.DeduplicateMode = Sentry.DeduplicateMode.All;
            })
            .CreateLogger();

        Sentry.SentryXamarin.Init(options =>
        {
            options.Dsn = isIOs ? "https://IOS_DSN_PUBLIC_KEY@sentry.io/0" : "https://ANDROID_DSN_PUBLIC_KEY@sentry.io/0";
            options.AddXamarinFormsIntegration();
        });

        Sentry.SentrySdk.ConfigureScope(scope =>
        {
            // This passes the current static values back through GetDeviceInfo, which leaves them
            // unchanged. A later GetDeviceInfo call updates the fields but not this scope user.
            scope.User = GetDeviceInfo(deviceId, deviceCode);
        });
            
        // Replays events captured before Log.Logger was replaced, so early log lines also reach
        // the file, App Center and Sentry sinks.
        foreach (var logEvent in InMemorySink.Instance.LogEvents)
        {
            Log.Logger.Write(logEvent);
        }
            
        InMemorySink.Instance.Dispose();
            
        TaskScheduler.UnobservedTaskException += (o, e) =>
        {
            Log.Error(e.Exception, "Unobserved Task Exception");
            // Marking the exception observed stops the runtime's escalation policy for unobserved
            // task exceptions.
            e.SetObserved();
        };
        AppDomain.CurrentDomain.UnhandledException += (sender, evt) =>
        {
            var exception = evt.ExceptionObject as Exception;

            // When the process is terminating, CloseAndFlush pushes buffered events to the sinks
            // before exit. ExceptionObject need not be an Exception, so its ToString is logged
            // instead.
            if (evt.IsTerminating)
            {
                if (exception != null)
                    Log.Fatal(exception, "UnhandledException Crash");
                else
                    Log.Fatal("UnhandledException Crash: {object}", evt.ExceptionObject.ToString());

                Log.CloseAndFlush();
            }
            else if (exception != null)
                Log.Error(exception, "UnhandledException");
            else
                Log.Error("UnhandledException: {object}", evt.ExceptionObject.ToString());
        };
            
        // The task is not awaited, so startup isn't blocked.
        Task.Run(CheckAppCenterCrashes);

        return serviceProvider;
    }
        



    /// <summary>
    /// Turns App Center crash reporting on if it is off. It then logs a low-memory warning from the
    /// last session as Error, and a last-session crash as Fatal with the report destructured.
    /// </summary>
    private static async Task CheckAppCenterCrashes()
    {
        if (!await Crashes.IsEnabledAsync())
        {
            await Crashes.SetEnabledAsync(true);
        }

        if (await Crashes.HasReceivedMemoryWarningInLastSessionAsync())
        {
            Log.Error("Crashes.HasReceivedMemoryWarningInLastSessionAsync! true");
        }

        if (await Crashes.HasCrashedInLastSessionAsync())
        {
            var report = await Crashes.GetLastSessionCrashReportAsync();
            Log.Fatal("Crashes.HasCrashedInLastSessionAsync! {@report}", report);
        }
    }
        
    /// <summary>
    /// These are the defaults read by the DeviceInfo enricher until GetDeviceInfo is called.
    /// </summary>
    private static int deviceId = -1;
    private static string deviceCode = "Unknown";

    /// <summary>
    /// Stores both values for the log enricher, then builds a Sentry user. For example, (42, "A1")
    /// gives Id "42" and Username "A1". The caller must apply the returned user to a scope.
    /// </summary>
    public static Sentry.SentryUser GetDeviceInfo(int deviceId, string deviceCode)
    {
        Services.deviceId = deviceId;
        Services.deviceCode = deviceCode;
            
        var user = new Sentry.SentryUser()
        {
            Id = deviceId.ToString(),
            Username = deviceCode
        };

        return user;
    }
}
