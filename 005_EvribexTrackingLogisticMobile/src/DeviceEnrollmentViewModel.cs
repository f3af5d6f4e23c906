/*
 * Runs the device enrollment screen. The user types or scans an enrollment token, and the Enroll
 * command is enabled only when the token is well formed. DoEnroll then opens
 * DeviceEnrollmentExecutionViewModel modally and has it perform the enrollment. On success it runs
 * a full synchronization, reports analytics, sets the Sentry user, broadcasts credential messages,
 * may reconfigure the scanner and shows the synchronization results. On failure it maps the
 * returned error code to localized text. Every token change, whether typed or delivered through
 * OnScanEvent, passes through the EnrollmentToken setter, which normalizes the value and
 * re-triggers the command's CanEnroll check.
 */
using Device = Xamarin.Forms.Device;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using Evribex.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Common.Services;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Enums;
using System.ComponentModel;
using Sentry;
using Evribex.Tracking.Logistic.Mobile.Model;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class DeviceEnrollmentViewModel : BaseOperationViewModel
    {
        #region Private members
        /// <summary>
        /// The alphabet a token may use; ValidateEnrollmentToken rejects any character whose
        /// IndexOf here is negative.
        /// </summary>
        private const string enrollmentTokenPermittedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        #endregion

        #region Public properties

        public Command ShowEulaPrivacyCommand { get; set; }

        private ImageSource scanImage;
        public ImageSource ScanImage
        {
            get => scanImage;
            set => SetProperty(ref scanImage, value);
        }

        public SimpleCommand EnrollCommand { get; private set; }
        public SimpleCommand ScanCommand { get; private set; }

        private string enrollmentKey = string.Empty;

        /// <summary>
        /// Normalizes on every write: it trims, keeps the first 10 characters and uppercases, and
        /// it turns null or empty into an empty string, so the backing field is never null. For
        /// example, " ab12cd34ef56 " is stored as "AB12CD34EF".
        /// </summary>
        public string EnrollmentToken
        {
            get => enrollmentKey;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.Trim();

                    if (value.Length > 10)
                        value = value.Substring(0, 10);

                    value = value.ToUpper();
                }
                else
                {
                    value = string.Empty;
                }

                // Only an actual change re-evaluates CanEnroll; the null-conditional covers writes
                // made while EnrollCommand has not been created yet.
                if (SetProperty(ref enrollmentKey, value) == true)
                    EnrollCommand?.RaiseCanExecuteChanged();

            }
        }

        private readonly IAppSettingsManager _settings;
        private readonly IDeviceInfo deviceInfo;

        private IFacadeService HttpService { get; }

        private async void ShowEulaPrivacy()
        {
            await NavigationService.Push<EulaPrivacyPolicyViewModel>(TransitionType.Modal);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Any exception while loading the image, creating the commands or checking the token gate
        /// is logged and swallowed, so the view model is still built; a command not yet assigned at
        /// that point stays null.
        /// </summary>
        public DeviceEnrollmentViewModel(IAppSettingsManager appSettings, ILogger<DeviceEnrollmentViewModel> logger, IFacadeService httpService, IScannerManager scannerManager, Func<SynchronizationEngine> syncEngineFactory, IGeolocator geolocator, IDeviceInfo deviceInfo, CrossScanOperationContext context) :
            base(logger, scannerManager, syncEngineFactory, geolocator, context, appSettings)
        {
            this.deviceInfo = deviceInfo;
            _settings = appSettings;
            HttpService = httpService;

            try
            {
                ScanImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.ScanButton.png");

                EnrollCommand = new SimpleCommand(DoEnroll, CanEnroll);
                ScanCommand = new SimpleCommand(DoScan, CanScan);

                ShowEulaPrivacyCommand = new Command(ShowEulaPrivacy);

                var tokenGate = DependencyService.Resolve<RealmTokenGate>();
                // When the token store reports it was recreated, the user is warned with a
                // database error message box.
                if (tokenGate.HasTokenBaseBeenRecreated)
                {
                    UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.DatabaseError, Resources.Button_Close);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(DeviceEnrollmentViewModel) + ":constructor");
            }
        }
        #endregion

        #region Button implementation

        /// <summary>
        /// async void: exceptions caught at the end are logged and shown to the user rather than
        /// rethrown, since the command does not await this method.
        /// </summary>
        private async void DoEnroll()
        {
            if (EnrollmentToken != null)
            {
                // In appCenter we agreed with not log the TRACKING_ITEM Token info due to security issues
                IDictionary<string, string> eventProperties = new Dictionary<string, string>
                {
                    { "Device Code", AppContext.DeviceCode },
                    { "Version", deviceInfo.PackageVersion },
                    { "Operation Date", DateTime.UtcNow.ToString() },
                };

                // An empty token is reported as "Undefined"; otherwise the environment resolved
                // for the token is recorded as its description, id and base certificate URL.
                var resolvedEnvUrlString = "Undefined";
                if (!string.IsNullOrEmpty(EnrollmentToken))
                {
                    var enviromentUrls = _settings.GetKnownUrlsForToken(EnrollmentToken);
                    resolvedEnvUrlString = $"{enviromentUrls.Description} ({enviromentUrls.Id}): {enviromentUrls.BaseCertificateUrl}";
                }

                eventProperties.Add("Environment", resolvedEnvUrlString);

                try
                {
                    DeviceEnrollmentExecutionViewModel vmDeviceEnrollment = null;

                    // The initializer gives the token to the execution view model, marks it
                    // running and keeps a reference, so this method can call Enroll and read
                    // Success and ErrorMessage after the push.
                    await NavigationService.Push<DeviceEnrollmentExecutionViewModel>(TransitionType.Modal, vm =>
                    {
                        vm.EnrollmentToken = EnrollmentToken;
                        vm.Running = true;
                        vmDeviceEnrollment = vm;
                    });

                    // Exceptions from Enroll are logged and noted in the analytics properties but
                    // not rethrown, so control still reaches the Success check below; the finally
                    // clears Running whether or not Enroll threw.
                    try
                    {
                        if (vmDeviceEnrollment == null)
                            throw new Exception("vmDeviceEnrollment is null!");

                        await vmDeviceEnrollment.Enroll();

                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, nameof(DeviceEnrollmentViewModel) + ":" + nameof(DoEnroll));
                        eventProperties.Add(nameof(DeviceEnrollmentViewModel) + ":" + nameof(DoEnroll), "x.IsFaulted with Exception");
                    }
                    finally
                    {
                        if (vmDeviceEnrollment != null)
                            vmDeviceEnrollment.Running = false;
                    }

                    if (vmDeviceEnrollment.Success)
                    {
                        // The full synchronization finishes before the event is sent, so its
                        // overall result can be reported as "Status": "Ok" only when OverallResult
                        // is true, otherwise "Error on First Sync".
                        await SyncEngineFactory().GoSynchronize(SyncTypes.FullSync);

                        eventProperties.Add("Tracking Location Code", (AppContext.TrackingLocation?.Code ?? "-Error on Enroll-"));
                        if (AppContext.LastSynchronizationResults?.OverallResult == true)
                            eventProperties.Add("Status", "Ok");
                        else
                            eventProperties.Add("Status", "Error on First Sync");

                        Analytics.TrackEvent("Device Enrolled", eventProperties);

                        // RefreshDevice runs before CurrentDevice is read, so the Sentry user
                        // reflects the enrolled device; -1 is passed when no device id is
                        // available.
                        var appContext = DependencyService.Resolve<IApplicationContext>();
                        appContext.RefreshDevice();
                        SentrySdk.ConfigureScope(scope => scope.User = Common.Services.Services.GetDeviceInfo(appContext.CurrentDevice?.Id ?? -1, appContext.DeviceCode));

                        // Sends "HasCredentials" with true and then "LiveNotificationConnect"
                        // through MessagingCenter, with this view model as sender.
                        MessagingCenter.Send<object, bool>(this, "HasCredentials", true);
                        MessagingCenter.Send<object>(this, "LiveNotificationConnect");

                        // Runs only on iOS, only when the current scanner's family is not
                        // ScannerFamily.Datalogic, and only if the synced features include both
                        // CanManageSsccInBatchMode and CanScanSsccQRCodes. In that case the
                        // scanner becomes ScannerType.Zebra with only the six listed symbologies
                        // enabled, and the choice is persisted as the "ScannerDecoder" setting. If
                        // the scanner is already that type, nothing changes.
                        if (ScannerManager.CurrentScanner.GetScannerType().GetFamily() != ScannerFamily.Datalogic && Device.RuntimePlatform == Device.iOS)
                        {
                            if (appContext.Realm.All<RFeature>().FirstOrDefault(f => f.FeatureName == Features.CanManageSsccInBatchMode.ToString()) != null)
                            {
                                if (appContext.Realm.All<RFeature>().FirstOrDefault(f => f.FeatureName == Features.CanScanSsccQRCodes.ToString()) != null)
                                {
                                    var newScannerType = ScannerType.Zebra;
                                    if (newScannerType != ScannerManager.CurrentScanner.GetScannerType())
                                    {
                                        ScannerManager.InitializeScanner(ScannerType.Zebra);
                                        Scanner.SetAllSymbologiesEnabled(false);
                                        Scanner.SetSymbologyEnabled(CodeType.Code39, true);
                                        Scanner.SetSymbologyEnabled(CodeType.Code128, true);
                                        Scanner.SetSymbologyEnabled(CodeType.DataMatrix, true);
                                        Scanner.SetSymbologyEnabled(CodeType.GS1, true);
                                        Scanner.SetSymbologyEnabled(CodeType.QR, true);
                                        Scanner.SetSymbologyEnabled(CodeType.GS128, true);
                                        _settings.AddOrUpdateSetting("ScannerDecoder", newScannerType.ToString());
                                        _settings.SaveSettings();
                                    }
                                }
                            }
                        }

                        // The results page is pushed last, after analytics, messaging and scanner
                        // setup have completed.
                        await NavigationService.Push<SynchronizationResultViewModel>(TransitionType.Modal);
                    }
                    else
                    {
                        eventProperties.Add("Status", "Unsucessful");

                        // Known server codes are replaced by matching localized text, both in the
                        // "Reason" property and in the execution view model's ErrorMessage; any
                        // other value, null included, gets the generic failure text.
                        if (vmDeviceEnrollment.ErrorMessage == "InvalidActivationCode")
                        {
                            eventProperties.Add("Reason", Resources.EnrollmentExecution_TokenExpiredFailureText);
                            vmDeviceEnrollment.ErrorMessage = Resources.EnrollmentExecution_TokenExpiredFailureText;
                        }
                        else if (vmDeviceEnrollment.ErrorMessage == "DeviceNotFound")
                        {
                            eventProperties.Add("Reason", Resources.EnrollmentExecution_TokenInvalidFailureText);
                            vmDeviceEnrollment.ErrorMessage = Resources.EnrollmentExecution_TokenInvalidFailureText;
                        }
                        else if (vmDeviceEnrollment.ErrorMessage == "EnrollmentNotAllowedInSubscription")
                        {
                            eventProperties.Add("Reason", Resources.EnrollmentExecution_NotAllowedInSubFailureText);
                            vmDeviceEnrollment.ErrorMessage = Resources.EnrollmentExecution_NotAllowedInSubFailureText;
                        }
                        else if (vmDeviceEnrollment.ErrorMessage == "MaxDeviceQuotaReached")
                        {
                            eventProperties.Add("Reason", Resources.EnrollmentExecution_MaxDeviceQuotaFailureText);
                            vmDeviceEnrollment.ErrorMessage = Resources.EnrollmentExecution_MaxDeviceQuotaFailureText;
                        }
                        else if (vmDeviceEnrollment.ErrorMessage == "CertificatePinningError")
                        {
                            eventProperties.Add("Reason", Resources.EnrollmentExecution_CertificatePinningFailureText);
                            vmDeviceEnrollment.ErrorMessage = Resources.EnrollmentExecution_CertificatePinningFailureText;
                        }
                        else
                        {
                            eventProperties.Add("Reason", Resources.EnrollmentExecution_FailureText);
                            vmDeviceEnrollment.ErrorMessage = Resources.EnrollmentExecution_FailureText;
                        }
                        Analytics.TrackEvent("Device Enrolled", eventProperties);
                    }
                }
                catch (Exception ex)
                {
                    // The property is added after logging but the event is not sent on this path;
                    // an error message is shown instead.
                    Logger.LogError(ex, nameof(DeviceEnrollmentViewModel) + ":" + nameof(DoEnroll));
                    eventProperties.Add(nameof(DeviceEnrollmentViewModel) + ":" + nameof(DoEnroll), "Exception thrown");
                    UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.EnrollmentExecution_FailureText, Resources.Button_Close);
                }
            }
        }

        /// <summary>
        /// Backs EnrollCommand's enabled state and is re-evaluated whenever EnrollmentToken
        /// changes.
        /// </summary>
        private bool CanEnroll()
        {
            return ValidateEnrollmentToken();
        }

        private void DoScan()
        {
            try
            {
                // Starts scanning; the scanned code arrives later through OnScanEvent. If starting
                // throws, the error is logged and an error message box is shown.
                Scanner.StartScanning(ScannerMode.Selection);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "DeviceEnrollmentViewModel:DoScan");
                UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.ScanOperation_DeviceErrorDescription, Resources.Button_Close, 3000);
            }
        }

        private bool CanScan()
        {
            // ScanCommand is enabled exactly when the base class reports the scan button as
            // visible.
            return ScanButtonVisible;
        }

        #endregion

        #region Scanner events
        /// <summary>
        /// Every status other than ScanError counts as a read. The user gets a success notification
        /// without haptics, and the code, after RemoveSpecialCharacters, goes through the
        /// EnrollmentToken setter and its normalization.
        /// </summary>
        public override void OnScanEvent(CodeScanCompletedEventArgs args)
        {
            try
            {
                if (args.Status != CodeScanCompletedStatus.ScanError)
                {
                    Scanner.Notify(ScannerNotificationType.Success, ApplicationContext.ScannerNotification, haptic: false);
                    EnrollmentToken = args.Code?.RemoveSpecialCharacters();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "DeviceEnrollmentViewModel:OnScanEvent");
            }
            // Sits outside the try, so scanning stops after every scan event, including error
            // statuses and thrown exceptions.
            Scanner.StopScanning();
        }
        #endregion

        /// <summary>
        /// Accepts only tokens of exactly 10 characters drawn from A–Z and 0–9. For example,
        /// "AB12CD34EF" passes, "AB12-CD34E" fails on the hyphen and "AB12" fails on length.
        /// </summary>
        private bool ValidateEnrollmentToken()
        {
            if (EnrollmentToken == null || EnrollmentToken.Length != 10)
                return false;

            var newToke = EnrollmentToken.ToUpper();
            for (var i = 0; i < newToke.Length; i++)
            {
                var item = newToke[i];

                if (enrollmentTokenPermittedChars.IndexOf(item) < 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Stops the scanner after base disposal and drops the image reference.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Scanner.StopScanning();
            ScanImage = null;
        }
    }
}
