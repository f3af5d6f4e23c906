using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Plugin.Iconize;
using Plugin.Iconize.Fonts;

using Microsoft.Extensions.Logging;

using Acr.UserDialogs;


using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Extensions;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Application;

using Evribex.Tracking.Logistic.Mobile.Views;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Evribex.Tracking.Logistic.Mobile.Properties;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class App : Xamarin.Forms.Application
    {
        public static App Current => (App)Xamarin.Forms.Application.Current;

        readonly EnrollmentService enrollmentService;

        public IApplicationContext Context { get; }
        public IFormsInteractionService FormsInteractionService { get; }
        public INavigationService NavigationService { get; }

        #region Services
        private IScanner Scanner { get; }
        private ILogger Logger { get; }
        private IAppSettingsManager Settings { get; }
        private IGeolocator GeolocatorService { get; }
        #endregion

        private BriveriaLink appLink;
        private bool appStarted;
        public App(IAppSettingsManager appSettings, INavigationService navigationService, ILogger<App> logger,
            IGeolocator geolocator, IScanner scanner, IApplicationContext appContext, EnrollmentService enrollmentService, IFormsInteractionService formsInteractionService)
        {
            InitializeComponent();

            Plugin.Iconize.Iconize.With(new FontAwesomeBrandsModule())
                .With(new FontAwesomeRegularModule())
                .With(new FontAwesomeSolidModule());

            NavigationService = navigationService;

            Scanner = scanner;
            Logger = logger;
            Settings = appSettings;
            GeolocatorService = geolocator;
            Context = appContext;
            this.enrollmentService = enrollmentService;
            this.FormsInteractionService = formsInteractionService;
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
            AppCenter.Start("ios={ios-app-secret};" + "android={android-app-secret}", typeof(Analytics), typeof(Crashes));

            Logger.LogDebug("App:OnStart. AppStarted: {STARTED}.", this.appStarted);

            try
            {

#if RELEASE
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    IRootDetectionService rootDetectionService = DependencyService.Resolve<IRootDetectionService>(DependencyFetchTarget.GlobalInstance);
                    if (rootDetectionService != null)
                    {
                        if (rootDetectionService.IsDeviceRooted)
                        {
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                            {
                                await NavigationService.MessageBox(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_WarningTitle, Evribex.Tracking.Logistic.Mobile.Properties.Resources.RootedDevice_Alert, Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Confirm);

                                rootDetectionService.CloseApp();
                            });
                        }
                    }
                }
#endif
                ((NavigationService)this.NavigationService).RegisterRefreshTimerCallback(this.GetGeoLocation, RefreshPriority.VeryHigh);

                this.LoadConfigurationFileSettings();

                DefineScannerSympologies();

                DefineApplicationLanguage();
               
                Task.Run(() =>
                {
                    FileHelper.CleanUpDatabaseBackups(30);
                });

                Task.Run(() =>
                {
                    FileHelper.CleanUpRealmBackups(30);
                });

                if (this.enrollmentService.IsDeviceEnrolled())
                {
                    MessagingCenter.Send<object, bool>(this, "HasCredentials", true);
                    Page mainPage = this.NavigationService.GetPageByViewModel<MenuViewModel>();
                    SetupMainPage(mainPage);
                }
                else
                {
                    this.enrollmentService.ClearAllData(true);
                    Page mainPage = this.NavigationService.GetPageByViewModel<DeviceEnrollmentViewModel>();
                    SetupMainPage(mainPage);
                }

                ProcessApplink();
                appStarted = true;
                SessionManager.Instance.OnSessionExpired = HandleSessionExpired;
                SessionManager.Instance.SessionDuration = TimeSpan.FromSeconds(Current.Context.DeviceSettings.InactivityTimeoutInSeconds);
            }
            catch (Exception exception)
            {
                this.Logger.LogError(exception, $"Error in {nameof(App)}:{nameof(OnStart)}");                
                throw;
            }
            void SetupMainPage(Page mainPage)
            {
                var page = new Controls.TransitionNavigationPage(mainPage);
                ((NavigationService)this.NavigationService).InitializeNavigation(page);
                page.BarBackgroundColor = Color.FromHex("#E0E0E0");
                page.BarTextColor = Color.Black;
                MainPage = page;
            }
        }

        protected override void OnSleep()
        {
            base.OnSleep();
        }

        protected override void OnResume()
        {
            // Handle when your app resumes 
            Logger.LogInformation("App resumed!");
            base.OnResume();
            if (Current.Context.DeviceSettings.LoginRequired == false)
                return;

            const int THRESHOLD_TIME_MINUTES = 1;
            if ((DateTimeOffset.Now - (DateTimeOffset)SessionManager.Instance.SessionExpirationTime).TotalMinutes >= THRESHOLD_TIME_MINUTES)
            {
                ForceLogout();
            }
        }

        private void HandleSessionExpired(object sender, EventArgs e)
        {
            ForceLogout();
        }

        async void ForceLogout()
        {
            // stop track
            SessionManager.Instance.EndTrackSession();
            var openModal = NavigationService.GetModalPageOpen();
            if (openModal != null)
            {
                if (openModal is LogInOutView) return;
            }
            await NavigationService.PushModal<LogInOutViewModel>();
        }

        public void GetGeoLocation()
        {
            GeolocatorService.GetGeoLocationTimer();
        }

        private void DefineScannerSympologies()
        {
            try
            {
                ScannerType type = Scanner.GetScannerType();
                if (type == ScannerType.Generic || type == ScannerType.Unitech || type == ScannerType.CSL || type == ScannerType.MC33 ||
                    type == ScannerType.TC75 || type == ScannerType.DP | type == ScannerType.None || type == ScannerType.Zebra || type == ScannerType.Cognex)
                {
                    Scanner.SetAllSymbologiesEnabled(false);

                    Scanner.SetSymbologyEnabled(CodeType.UPC, true);
                    Scanner.SetSymbologyEnabled(CodeType.EAN128, true);
                    Scanner.SetSymbologyEnabled(CodeType.Code128, true);
                    Scanner.SetSymbologyEnabled(CodeType.Code39, true);
                    Scanner.SetSymbologyEnabled(CodeType.ITF, true);
                    Scanner.SetSymbologyEnabled(CodeType.QRCode, true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, $"{nameof(App)}:{nameof(DefineScannerSympologies)}");
            }

        }

        private void LoadConfigurationFileSettings()
        {
            #region Code Counting Mode Setting
            Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.ApplicationLanguage = this.Settings.Value("ScreenLanguageSetting", Languages.en, true);
            Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.SettingsPassword = this.Settings.Value("SettingsPasswordSetting", PasswordEncryptor.Encrypt("{default-settings-password}"));
            Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.HideUnitTypeIcon =  this.Settings.Value("HideUnitTypeSetting", bool.FalseString, true).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.DisableCleanupOnDock = this.Settings.Value("DisableCleanupOnDockSetting", bool.FalseString, true).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.Enable1DSymbology = this.Settings.Value("Enable1DSymbology", bool.FalseString, true).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.ScanOperationScannerDecoder = this.Settings.Value("ScanOperationScannerDecoder", this.Scanner.GetScannerType().ToString(), true).ToEnum<ScannerType>();
            Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.ScannerNotification = this.Settings.Value("ScannerNotification", Enums.ScannerNotifications.Beep, true).ToEnum<ScannerNotifications>();
            Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.DoubleScanNotfication = this.Settings.Value("DoubleScanNotificationSetting", bool.FalseString, true).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            this.Context.CodeCountingMode = this.Settings.Value("CodeCountingMode", CodeCountingModes.Decoded.ToString(), true).ToEnum<CodeCountingModes>();
            Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.AutoJumpToNextScreen = this.Settings.Value("AutoJumpToNextScreen", bool.FalseString, true).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            #endregion

        }

        public static void DefineApplicationLanguage()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                LocalizeService.SetLocale(Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext.ApplicationLanguage ?? "en");
            }
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            this.Logger.LogInformation("App:OnAppLinkRequestReceived! Url: {URL} AppStarted: {started}", uri.ToString(), this.appStarted);
            if (uri.Scheme.Equals("inxtd", StringComparison.OrdinalIgnoreCase) == true &&
                uri.Host.Equals("open", StringComparison.OrdinalIgnoreCase) == true)
            {
                try
                {
                    string q = uri.Query;
                    int cp = q.IndexOf("?op=");
                    if (cp < 0)
                    {
                        this.Logger.LogWarning("App:OnAppLinkRequestReceived ActivityId: {ACTIVITY}. Operation parameter is missing/wrong {DATA}.", this.GetHashCode(), uri.ToString());
                        return;
                    }
                    int cnp = q.IndexOf("&pl=");
                    if (cnp < 0)
                    {
                        this.Logger.LogWarning("App:OnAppLinkRequestReceived ActivityId: {ACTIVITY}. Payload parameter is missing {DATA}.", this.GetHashCode(), uri.ToString());
                        return;
                    }
                    cp += 4;
                    string o = q.Substring(cp, cnp - 4);
                    cnp += 4;
                    string p = q.Substring(cnp, q.Length - cnp);
                    if (Enum.TryParse(o, true, out ScanModes operation) == false)
                    {
                        this.Logger.LogWarning("App:OnAppLinkRequestReceived ActivityId: {ACTIVITY}. Operation parameter is missing/wrong {DATA}.", this.GetHashCode(), o);
                        return;
                    }
                    if (appStarted == true && this.NavigationService.CurrentPage is MenuView == false)
                    {
                        this.DisplayWarning(Evribex.Tracking.Logistic.Mobile.Properties.Resources.AppToApp_OperationInProgress, operation, p, true);
                        return;
                    }
                    if (appStarted == true && this.NavigationService.CurrentPage is MenuView mv && mv is MenuView && mv.BindingContext is MenuViewModel mvm && mvm is MenuViewModel &&
                        mvm.MenuOperationMode == MenuViewModel.OperationModeEnum.MustSynchronize)
                    {
                        this.DisplayWarning(Evribex.Tracking.Logistic.Mobile.Properties.Resources.AppToApp_SynchronizationRequired, operation, p, true);
                        return;
                    }
                    appLink = new BriveriaLink(operation, p);
                    if (appStarted == true)
                    {
                        this.ProcessApplink();
                    }
                }
                catch (Exception e)
                {
                    this.Logger.LogError(e, "Error in App:OnAppLinkRequestReceived. {DATASTRING}.", uri);
                }
            }
            base.OnAppLinkRequestReceived(uri);
        }

        private void DisplayWarning(string message, ScanModes operation, string payload, bool sendCancelStatus)
        {
            Acr.UserDialogs.AlertConfig config = new Acr.UserDialogs.AlertConfig()
            {
                OkText = Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Close,
                Title = Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_WarningTitle,
                Message = message
            };
            if (sendCancelStatus == true)
            {
                config.OnAction += () =>
                {
                    switch (operation)
                    {
                    }
                };
            }
            UserDialogs.Instance.Alert(config);
        }

        private void ProcessApplink()
        {
            if (appLink != null)
            {
                Logger.LogDebug("App:ProcessApplink starts");
                ScanModes operation = appLink.Operation;
                string payload = appLink.Payload;
                appLink = null;

                DynamicPropertiesViewModel vm = DependencyService.Resolve<DynamicPropertiesViewModel>(DependencyFetchTarget.GlobalInstance).InScanMode(operation, payload);
                DynamicPropertiesOperation.OperationStatus operationStatus = vm.InitializeOperation();
                if (operationStatus == DynamicPropertiesOperation.OperationStatus.Ok)
                {
                    Logger.LogDebug("ProcessApplink:OnAppLinkRequestReceived prep screen ok");
                    vm.BeginOperationTransaction();
                    NavigationService.Push(vm, TransitionType.FromRightTransition);
                }
                else
                {
                    Logger.LogDebug("ProcessApplink:OnAppLinkRequestReceived prep screen KO");
                    FormsInteractionService.MessageBox(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_WarningTitle,
                        DynamicPropertyOperationManager.GetMasterDataMissingMessage(operationStatus, DynamicPropertyOperationManager.IntermediateElementLoadingError),
                        Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Close);
                }
            }
        }

    }
}
