/*
 * Registers the app's services through extension methods that AddCommonServices chains together.
 * View models and views come from NavigationService's type lists and are added as transients. Most
 * services go through the WithFunc helpers, which add the service plus a Func<T> so that consumers
 * can resolve it lazily or repeatedly. Each Realm gate is registered once as a singleton and
 * reused as a hosted service, and RealmGate also backs the Func<Realm> factories, so every
 * consumer of a gate shares the same instance.
 */
using Evribex.Tracking.Logistic.Mobile.Synchronization.RealTime;
using System;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Scanner;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Evribex.Tracking.Logistic.Mobile.Common.Services;

public static class Startup
{
    /// <summary>
    /// If a type added here also appears in NavigationService.ViewModels, Microsoft DI resolves the
    /// last registration for it, so the later single registrations below take precedence.
    /// </summary>
    public static IServiceCollection AddViewModels(this IServiceCollection services)
    {
        foreach (var viewModelType in NavigationService.ViewModels)
            services.AddTransient(viewModelType);
            
        services.AddSingleton<MenuViewModel>();
        // Adds the camera scanner page mapping to the navigation service; this runs after the loop
        // above has already enumerated NavigationService.ViewModels.
        NavigationService.Register<CameraScannerViewModel, Evribex.Tracking.Logistic.Mobile.Views.CameraScannerPage>();
        services.AddTransient(typeof(Evribex.Tracking.Logistic.Mobile.CameraScannerViewModel));
        services.AddTransient<DynamicMenuViewModel>();
        services.AddSingletonWithFunc<AppFooterViewModel>();
        services.AddSingleton<CrossScanOperationContext>();
        
        return services;
    }
        
    public static IServiceCollection AddViews(this IServiceCollection services)
    {
        foreach (var viewType in NavigationService.Views)
            services.AddTransient(viewType);
            
        return services;
    }
    
    /// <summary>
    /// Adds T as a singleton, plus a singleton Func&lt;T&gt; that resolves T from the provider on
    /// each call. Every invocation therefore returns the same instance, which is created only on
    /// first use.
    /// </summary>
    public static IServiceCollection AddSingletonWithFunc<T>(this IServiceCollection services)
        where T : class
    {
        services
            .AddSingleton<T>()
            .AddSingleton(sp => new Func<T>(() => sp.GetRequiredService<T>()));
        
        return services;
    }
    
    /// <summary>
    /// The Func&lt;T&gt; resolves through the service type T, so it returns the TImpl singleton
    /// registered for T rather than a separate TImpl.
    /// </summary>
    public static IServiceCollection AddSingletonWithFunc<T, TImpl>(this IServiceCollection services)
        where T : class
        where TImpl : class, T
    {
        services
            .AddSingleton<T, TImpl>()
            .AddSingleton(sp => new Func<T>(() => sp.GetRequiredService<T>()));
        
        return services;
    }
    
    /// <summary>
    /// This is the transient variant: every resolve or Func&lt;T&gt; call asks the provider again
    /// and gets a new T.
    /// </summary>
    public static IServiceCollection AddTransientWithFunc<T>(this IServiceCollection services)
        where T : class
    {
        services
            .AddTransient<T>()
            .AddTransient(sp => new Func<T>(() => sp.GetRequiredService<T>()));
        
        return services;
    }
    
    public static IServiceCollection AddTransientWithFunc<T, TImpl>(this IServiceCollection services)
        where T : class
        where TImpl : class, T
    {
        services
            .AddTransient<T, TImpl>()
            .AddTransient(sp => new Func<T>(() => sp.GetRequiredService<T>()));
        
        return services;
    }
        
    public static IServiceCollection AddCommonServices(this IServiceCollection services)
    {
        services.AddResolverEngine();

        services.AddViewModels();
        services.AddViews();
        
        // The sync engines are transient, so each Func call yields a fresh engine, while the local
        // storage manager and background synchronizer are shared singletons.
        services.AddTransientWithFunc<SynchronizationEngine>();
        services.AddTransientWithFunc<FirstSyncEngine>();
        services.AddSingletonWithFunc<LocalStorageManager>();
        services.AddSingletonWithFunc<BackgroundSynchronizer>();

        services.AddSingletonWithFunc<IApplicationContext, ApplicationContext>();
            
        services.AddSingletonWithFunc<IStorageService, StorageService>();
            
        services.AddSingletonWithFunc<IAppSettingsManager, AppSettingsManager>();
            
        services.AddSingletonWithFunc<INavigationService, NavigationService>();
        services.AddSingletonWithFunc<SsccService>();
        // REST clients are transient, so each resolve or Func call produces a new client, while
        // RestClientFactory and AccessTokenHolder below are single shared instances.
        services.AddTransientWithFunc<ICertifiedRestClient, CertificatedRestClient>();
        services.AddTransientWithFunc<IRestClient, AnomymousRestClient>();
        services.AddTransientWithFunc<ITokenizedRestClient, TokenizedRestClient>();
        
        services.AddSingletonWithFunc<IFacadeService, FacadeService>();
        services.AddSingletonWithFunc<DumpService>();
        services.AddSingleton<RestClientFactory>();
        services.AddSingleton<AccessTokenHolder>();
        
        services.AddSingletonWithFunc<EnrollmentService>();
        
        services.AddSingletonWithFunc<IPinService, PinService>();
        
        services.AddSingletonWithFunc<App>();

        services.AddSingletonWithFunc<Framework.Application.Printer.PrinterSettingsService>();
            
        services.AddSingletonWithFunc<IRoleAuthorizationProvider, RoleAuthorizationProvider>();
            
        // Only the factory is added here. Invoking it requires an IScanner registration; without
        // one, GetRequiredService throws InvalidOperationException when the Func is called, not at
        // registration.
        services.AddSingleton<Func<IScanner>>(sp =>
        {
            return () => sp.GetRequiredService<IScanner>();
        });

        services.AddSingleton<ProductResolver>();

        // The two transient factories below call GetInstance or GetInstanceAsync on this single
        // gate, and the hosted-service registration returns the same object instead of creating a
        // second one.
        services.AddSingleton<RealmGate>();
        services.AddTransient(sp =>
        {
            Func<Realms.Realm> func = () => sp.GetRequiredService<RealmGate>().GetInstance();
            return func;
        });
        services.AddTransient(sp =>
        {
            Func<Task<Realms.Realm>> func = () => sp.GetRequiredService<RealmGate>().GetInstanceAsync();
            return func;
        });
        services.AddHostedService(sp => sp.GetRequiredService<RealmGate>());
            
        // This follows the same pattern as RealmGate: the factory overload of AddHostedService
        // reuses the registered singleton, whereas AddHostedService<T>() alone would construct
        // another instance.
        services.AddSingleton<RealmTokenGate>(); 
        services.AddHostedService(sp => sp.GetRequiredService<RealmTokenGate>());
            
        services.AddSingleton<RealmStockGate>(); 
        services.AddHostedService(sp => sp.GetRequiredService<RealmStockGate>());
            
        services.AddSingleton<Evribex.Tracking.Logistic.Mobile.Synchronization.Synchronizer>(); 

            
        services.AddSingleton<CrashDump>(); 
        services.AddSingleton<CrashDumpService>(); 
            
        services.AddSingleton<DatabaseCleanUpService>();
            
        // The scanner and screen services are shared singletons, each also exposed as a Func<T>
        // over the interface registration.
        services.AddSingletonWithFunc<IScannerInit, Scanner.ScannerInit>();
        services.AddSingletonWithFunc<IScannerUserNotification, UI.ScannerUserNotification>();
        services.AddSingletonWithFunc<IScannerInfo, ScannerInfo>();
        services.AddSingletonWithFunc<IScreens, UI.Screens>();

        services.AddSingletonWithFunc<ITransmissionStatusUpdater, TransmissionStatusUpdater>();

        // The hosted-service factory returns the same singleton. AddHostedService requires its
        // type to implement IHostedService, so ILiveNotification must derive from it.
        services.AddSingleton<ILiveNotification, Synchronization.RealTime.LiveNotification>();
        services.AddHostedService<ILiveNotification>(sp => sp.GetRequiredService<ILiveNotification>());
        
        return services;
    }
}
