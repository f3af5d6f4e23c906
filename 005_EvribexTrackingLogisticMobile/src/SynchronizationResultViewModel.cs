/*
 * Backs the page shown after a synchronization run by turning the last synchronization result held
 * in the shared application context into bindable flags, texts and commands. Initialize reads that
 * result and sets every property. It runs from the constructor and again after a successful retry.
 * Whether the server demanded security enrollment decides which commands exist: the normal path
 * gets commands for the menu, the preparation screen, date settings and the marketplace, while the
 * enrollment path gets menu, retry and unregister commands. After a retry, every binding is
 * refreshed at once.
 */
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Views;
using Microsoft.Extensions.Logging;
using IdentityModel.Client;
using Xamarin.Forms;
using System;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class SynchronizationResultViewModel : BasePageViewModelWithUnregisterDevice
    {
        #region - - - - - - Properties - - - - - -

        /// <summary>
        /// Starts true, but Initialize always overwrites it with the result's OverallResult.
        /// </summary>
        private bool success = true;
        public bool Success
        {
            get => success;
            set => SetProperty(ref success, value);
        }

        /// <summary>
        /// Drives the success icon. Initialize sets it true only when the sync succeeded and no
        /// validation errors are shown.
        /// </summary>
        private bool iconSuccess = true;
        public bool IconSuccess
        {
            get => iconSuccess;
            set => SetProperty(ref iconSuccess, value);
        }

        private bool needsTimeCorrected = false;
        public bool NeedsTimeCorrected
        {
            get => needsTimeCorrected;
            set => SetProperty( ref needsTimeCorrected , value );
        }

        /// <summary>
        /// A plain auto-property with no change notification, so bindings see new values only when
        /// it is set before binding or when all properties are refreshed after a retry.
        /// </summary>
        public string UpgradeTitle { get; set; } = string.Empty;

        public string UpgradeMessage { get; set; } = string.Empty;

        /// <summary>
        /// Compares against the Xamarin.Forms platform name, so date correction is offered
        /// everywhere except iOS.
        /// </summary>
        public bool CanUpdateDateTime => Device.RuntimePlatform != "iOS";

        private bool upgradeRequired = false;
        public bool UpgradeRequired
        {
            get => upgradeRequired;
            set => SetProperty(ref upgradeRequired, value);
        }

        private bool needsUnregister = false;
        public bool NeedsUnregister
        {
            get => needsUnregister;
            set => SetProperty(ref needsUnregister, value);
        }

        private bool canRetry = false;
        public bool CanRetry
        {
            get => canRetry;
            set => SetProperty(ref canRetry, value);
        }

        /// <summary>
        /// These computed properties raise no notification of their own. They update on screen only
        /// through the empty-name PropertyChanged raised in DoRetry.
        /// </summary>
        public bool CanGoToMenu => NeedsUnregister == false;
        /// <summary>
        /// If LastSynchronizationResults is null, the lifted comparison null != MobileDisabled is
        /// true, so only NeedsUnregister decides.
        /// </summary>
        public bool CanContinue => NeedsUnregister == false
                                   && appContext.LastSynchronizationResults?.CurrentOperationMode != OperationModes.MobileDisabled;

        private bool synchronizedSomething = false;
        public bool SynchronizedSomething
        {
            get => synchronizedSomething;
            set => SetProperty( ref synchronizedSomething , value );
        }


        private bool hasSyncSummary = false;
        public bool HasSyncSummary
        {
            get => hasSyncSummary;
            set => SetProperty( ref hasSyncSummary , value );
        }

        private bool hasValidationErrors = false;
        public bool HasValidationErrors
        {
            get => hasValidationErrors;
            set => SetProperty( ref hasValidationErrors , value );
        }

        private string syncSummary = string.Empty;

        public string SyncSummary
        {
            get => syncSummary;
            set => SetProperty( ref syncSummary , value );
        }

        /// <summary>
        /// Filled only on the non-enrollment path of Initialize. On the enrollment path it keeps
        /// its previous value, which is null at first.
        /// </summary>
        public string SyncResultMobileNeedsTimeCorrectedBody { get; set; }

        private string validationErrorSummary = string.Empty;
        public string ValidationErrorSummary
        {
            get => validationErrorSummary;
            set => SetProperty(ref validationErrorSummary, value);
        }

        private string errorTitle = string.Empty;

        public string ErrorTitle
        {
            get => errorTitle;
            set => SetProperty( ref errorTitle , value );
        }

        private string errorMessage = string.Empty;

        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty( ref errorMessage , value );
        }

        public SimpleCommand GoMenuCommand { get; set; }
        public SimpleCommand GoUnregisterCommand { get; set; }
        public SimpleCommand GoRetryCommand { get; set; }
        public SimpleCommand GoToPreparationScreenCommand { get; set; }
        public SimpleCommand SetDateTimeCommand { get; set; }

        public SimpleCommand DownloadNowCommand{ get; private set; }

        #endregion

        public bool _isActive;

        readonly IApplicationContext appContext;

        public SynchronizationResultViewModel(IApplicationContext appContext, IAppSettingsManager appSettings,
            ILogger<SynchronizationResultViewModel> logger,
            IFacadeService httpService, EnrollmentService enrollmentService, IScannerManager scannerManager,
            IScannerInfo scannerInfo)
            : base(appSettings, logger, httpService, scannerManager, enrollmentService, scannerInfo)
        {
            this.appContext = appContext;
            Initialize();
        }

        /// <summary>
        /// Any exception is logged and rethrown, so a failure during construction makes the
        /// constructor itself throw.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Stores an empty result back into the context when none exists, so every read
                // below can dereference it without null checks.
                appContext.LastSynchronizationResults ??= new SynchronizationResult();

                // Synchronization Summary
                SyncSummary = appContext.LastSynchronizationResults.SyncSummary ?? string.Empty;
                HasSyncSummary = !string.IsNullOrEmpty( SyncSummary );

                // Substring drops exactly one character. With a one-character newline such as
                // "\n", "A\nB\n" becomes "A\nB".
                if ( HasSyncSummary && SyncSummary.EndsWith( Environment.NewLine ) )
                {
                    SyncSummary = SyncSummary.Substring( 0 , SyncSummary.Length - 1 );
                }

                ValidationErrorSummary = appContext.LastSynchronizationResults.ValidationErrorSummary ?? string.Empty;

                // The ?? above guarantees a non-null string here, so EndsWith is called without a
                // null check.
                if(ValidationErrorSummary.EndsWith(Environment.NewLine))
                {
                    ValidationErrorSummary = ValidationErrorSummary.Substring(0, ValidationErrorSummary.Length - 1);
                }

                SynchronizedSomething =
                    appContext.LastSynchronizationResults.SynchronizedSomething;

                // The resource fallbacks apply only when the result's text is null. An empty
                // string is kept as is.
                ErrorMessage = appContext.LastSynchronizationResults.ErrorMessage ??
                               Properties.Resources.Synchronization_FailureBody;

                ErrorTitle = appContext.LastSynchronizationResults.ErrorTitle ??
                             Properties.Resources.MessageBox_WarningTitle;

                Success = appContext.LastSynchronizationResults.OverallResult;

                // Validation errors count only on a successful sync. For example, Success false
                // with summary "x" gives HasValidationErrors false and IconSuccess false.
                HasValidationErrors = false;

                SetUpgradeInfo( appContext.LastSynchronizationResults );

                NeedsTimeCorrected =
                    appContext.LastSynchronizationResults.NeedsTimeCorrection;

                NeedsUnregister = appContext.LastSynchronizationResults.SecurityEnrollmentRequired;

                // Retry is offered only when enrollment is required, and the device-status check
                // below can still withdraw it.
                CanRetry = NeedsUnregister;

                HasValidationErrors = Success
                                      && !string.IsNullOrEmpty( ValidationErrorSummary );

                IconSuccess = Success && !HasValidationErrors;

                // The two branches build different command sets. Commands not assigned in the
                // chosen branch stay null, or keep the instances from an earlier Initialize call.
                if ( !appContext.LastSynchronizationResults.SecurityEnrollmentRequired )
                {
                    Logger.LogInformation( $"{GetType().Name}:" +
                                           $"LastSynchronizationResults.SecurityEnrollmentRequired:Going to the main menu, All Ok." );

                    GoMenuCommand = new SimpleCommand( DoGoMenuCommand );
                    GoToPreparationScreenCommand = new SimpleCommand( DoPreparationScreenCommand );
                    SetDateTimeCommand = new SimpleCommand( DoSetDateTime );
                    DownloadNowCommand = new SimpleCommand(DoDownloadNow);

                    // ServerUtcDateTime is converted to device-local time before it is formatted
                    // into the time-correction message.
                    SyncResultMobileNeedsTimeCorrectedBody = string.Format( Properties.Resources.SyncResult_MobileNeedsTimeCorrectedBody ,
                        appContext.LastSynchronizationResults.ServerUtcDateTime.ToLocalTime() );

                }
                else
                {
                    Logger.LogWarning( appContext.LastSynchronizationResults.SynchronizationException ,
                        $"{GetType().Name}:" +
                        $"LastSynchronizationResults.SecurityEnrollmentRequired:A SecurityEnrollmentRequired message was received from the server." +
                        $"LastSynchronizationResults content: {appContext.LastSynchronizationResults}" );

                    // The null-conditional chain yields a nullable int. If the context or device
                    // is null, the comparison is false and CanRetry keeps its value.
                    if (appContext?.CurrentDevice?.Status < 2)
                    {
                        CanRetry = false;
                    }

                    GoMenuCommand = new SimpleCommand( DoGoMenuCommand );
                    GoRetryCommand = new SimpleCommand( DoRetry );
                    GoUnregisterCommand = new SimpleCommand( DoUnEnrollCommandAsync );
                }
            }
            catch ( Exception ex )
            {
                Logger.LogError( ex , $"{nameof(SynchronizationResultViewModel)}:" + "constructor" );
                throw;
            }
        }

        /// <summary>
        /// The ?. skips the call if Resolve returns null.
        /// </summary>
        void DoSetDateTime()
        {
            Xamarin.Forms.DependencyService.Resolve<IDeviceSettingsService>()
                ?.OpenDateSettings();
        }

        void DoDownloadNow()
        {
            Xamarin.Forms.DependencyService.Resolve<IDeviceSettingsService>()
                ?.OpenMarketplace();
        }

        #region - - - - - - Events - - - - - -

        /// <summary>
        /// Guards against overlapping runs, since async void handlers can be invoked again by
        /// repeated taps while a previous run is still awaiting.
        /// </summary>
        bool isUnregisterRunning = false;

        private async void DoUnEnrollCommandAsync()
        {
            if( isUnregisterRunning )
                return;

            isUnregisterRunning = true;

            // The flag is cleared both in the finally block and when the user declines the
            // confirmation, so a later tap can run the command again.
            if ( await NavigationService.Confirm(
                    Properties.Resources.MessageBox_WarningTitle ,
                    Properties.Resources.Enrollment_CancelConfirmationUnregister ,
                    Properties.Resources.Yes ,
                    Properties.Resources.No ) )
            {
                // The using block disposes the progress dialog once UnregisterDevice finishes.
                // Failures are caught and logged inside, so the dialog still closes.
                using ( var dlg = PopupDialogs.ShowProgressDialog(
                    Properties.Resources.DisplayActivity_PleaseWait , false ) )
                {
                    try
                    {
                        await UnregisterDevice( false );
                    }
                    catch ( Exception ex )
                    {
                        Logger.LogError( ex , $"{nameof(SynchronizationResultViewModel)}:" + "DoUnregister" );
                    }
                    finally
                    {
                        isUnregisterRunning = false;
                    }
                }
            }  
            else
                isUnregisterRunning = false;
        }

        /// <summary>
        /// Makes the menu the root, pops the navigation stack to it, and then closes an open modal
        /// page if there is one. A second modal is checked because one may have been opened for
        /// authentication.
        /// </summary>
        private async void DoGoMenuCommand()
        {
            NavigationService.SetMenuAsRoot(); // Back to the main menu
            await NavigationService.PopToRoot();

            var page = NavigationService.GetModalPageOpen();
            if(page == null) return;

            await NavigationService.PopModal();

            // Just in case there is another popup upon Authentication
            page = NavigationService.GetModalPageOpen();
            if (page != null && page is LogInOutView loginPage)
            {
                // A login modal is closed only when the device settings do not require login.
                // Otherwise it stays open on top of the menu.
                if(!AppContext.DeviceSettings.LoginRequired)
                    await NavigationService.PopModal();
            }
            else if ( Device.RuntimePlatform == "iOS" ) // Por la anomalía en iOS que provoca que se quede la app en su última página
            {
                // Sends the "iOsMenuStartTimer" message with this view model as the sender. Only
                // subscribers to that message name react.
                MessagingCenter.Send(this, "iOsMenuStartTimer");
            }

        }

        /// <summary>
        /// Runs a user-initiated synchronization through a factory resolved from the
        /// DependencyService. If enrollment is still required, the method returns and the page
        /// stays unchanged. Otherwise Initialize rebuilds all state, and an empty property name
        /// tells bindings that every property changed, including the computed CanGoToMenu and
        /// CanContinue.
        /// </summary>
        private async void DoRetry()
        {
            Logger.LogInformation($"{nameof(SynchronizationResultViewModel)}:DoRetry!" );
            var syncResult = await DependencyService.Resolve<Func<SynchronizationEngine>>( )().GoSynchronize( SyncTypes.UserInitiated );

            if(syncResult == SyncResults.SecurityEnrollmentRequired)
                return;

            Initialize();
            RaisePropertyChanged( string.Empty );
        }

        /// <summary>
        /// Hands navigation to the menu's view model, passing the current operation mode, only when
        /// the first page is a MenuView bound to a MenuViewModel and a result exists. In every
        /// other case it falls back to the menu.
        /// </summary>
        private async void DoPreparationScreenCommand()
        {
            var menu = NavigationService.FirstPage as MenuView;
            if (menu != null)
            {
                var vm = menu.BindingContext as MenuViewModel;

                if (vm != null && AppContext?.LastSynchronizationResults != null)
                {
                    await vm.NavigationToPreparationScreen(AppContext.LastSynchronizationResults.CurrentOperationMode);
                    return;
                } 
            }

            // DoGoMenuCommand is async void, so this call returns at its first await without
            // waiting for navigation to finish.
            DoGoMenuCommand();
        }

        #endregion

        /// <summary>
        /// An outdated version takes precedence over an available upgrade. For example, with both
        /// flags true, the outdated title is shown with LatestMobileVersion formatted into its
        /// message. With neither flag set, UpgradeTitle and UpgradeMessage keep their previous
        /// values, which are empty at first.
        /// </summary>
        private void SetUpgradeInfo(SynchronizationResult syncResult )
        {
            UpgradeRequired = syncResult.UpgradeMobileVersion || syncResult.OutdatedMobileVersion;

            if ( syncResult.OutdatedMobileVersion )
            {
                UpgradeTitle = Properties.Resources.SyncResult_OutdatedVersionTitle;
                UpgradeMessage = string.Format( Properties.Resources.SyncResult_OutdatedVersionMessage ,
                    syncResult.LatestMobileVersion );
            }
            else if ( syncResult.UpgradeMobileVersion )
            {
                UpgradeTitle = Properties.Resources.SyncResult_MobileVersionAvailableTitle;
                UpgradeMessage = Properties.Resources.SyncResult_MobileVersionAvailableBody;
            }
        }
    }
}
