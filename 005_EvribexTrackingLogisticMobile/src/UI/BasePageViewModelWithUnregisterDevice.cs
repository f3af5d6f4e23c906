/*
 * Adds device unregistration to page view models. It tracks an analytics event, unregisters
 * through EnrollmentService, and resets hardware scanners to the first available engine. It then
 * clears stored data, broadcasts that credentials are gone and navigates back to the enrollment
 * page.
 */
using Evribex.Tracking.Logistic.Mobile.Application;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Services;
using Xamarin.Forms;
using System.Collections.Generic;
using System;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Properties;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public abstract class BasePageViewModelWithUnregisterDevice : BasePageViewModelWithHttpService
    {
        protected IScannerManager ScannerManager { get; private set; }
        protected EnrollmentService EnrollmentService { get; private set; }
        private readonly IScannerInfo scannerInfo;

        protected IAppSettingsManager Settings { get; }

        protected BasePageViewModelWithUnregisterDevice(IAppSettingsManager appSettings, ILogger logger, IFacadeService httpService, IScannerManager scannerManager, EnrollmentService enrollmentService, IScannerInfo scannerInfo) : base(logger, httpService)
        {
            Settings = appSettings;
            ScannerManager = scannerManager;
            EnrollmentService = enrollmentService;
            this.scannerInfo = scannerInfo;
        }

        public async Task UnregisterDevice(bool deactivateFromBackend)
        {

            // The analytics properties are built before Unregister runs; a null location code is
            // reported as the not-defined text.
            var enrollmentAppCenterProps = new Dictionary<string, string>()
            {
                {"Device Code", AppContext.DeviceCode},
                {"Tracking Location Code", AppContext.TrackingLocation.Code ?? Resources.TLCode_NotDefined},
                {"Operation Date", DateTime.UtcNow.ToString()}
            };


            await EnrollmentService.Unregister(deactivateFromBackend);
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Device Unregistered", enrollmentAppCenterProps);

            // Camera scanners are left alone; other scanners switch to the first listed engine
            // when it differs, and the choice is saved under ScannerDecoder.
            if (ScannerManager.CurrentScanner.GetScannerType().GetFamily() != ScannerFamily.Camera)
            {
                var newScanner = scannerInfo.GetAvailableScanEngines().First().Key;
                if (newScanner != ScannerManager.CurrentScanner.GetScannerType())
                {
                    ScannerManager.InitializeScanner(newScanner).SetAllSymbologiesEnabled(true);
                    Settings.AddOrUpdateSetting("ScannerDecoder", newScanner.ToString());
                    Settings.SaveSettings();
                }
            }

            EnrollmentService.ClearAllData(true);
            // Subscribers learn credentials are gone and live notifications should disconnect.
            MessagingCenter.Send<object, bool>(this, "HasCredentials", false);
            MessagingCenter.Send<object>(this, "LiveNotificationDisconnect");

            // Enrollment becomes the root before popping, so the pops below land on it.
            NavigationService.SetEnrollmentAsRoot();

            // Up to two stacked modal pages are closed, and the open modal page is checked again
            // before each pop.
            if (NavigationService.GetModalPageOpen() != null)
            {
                await NavigationService.PopModal();
            }

            if (NavigationService.GetModalPageOpen() != null)
            {
                await NavigationService.PopModal();
            }

            // PopToRoot is skipped when the enrollment view is already showing.
            if (!(NavigationService.CurrentPage is DeviceEnrollmentView))
            {
                await NavigationService.PopToRoot();
            }
        }
    }
}
