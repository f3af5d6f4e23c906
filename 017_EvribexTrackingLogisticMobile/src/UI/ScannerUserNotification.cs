using System;
using Xamarin.Essentials;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    /// <summary>
    /// Wraps every scanner-related user message in a single-button Close dialog. Vibration failures
    /// are swallowed here so that feedback can never crash a scan.
    /// </summary>
    public class ScannerUserNotification : IScannerUserNotification
    {
        private readonly IFormsInteractionService formsInteractionService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="formsInteractionService">UI method service</param>
        public ScannerUserNotification(IFormsInteractionService formsInteractionService)
        {
            this.formsInteractionService = formsInteractionService;
        }

        /// <summary>
        /// Show a message box for an error
        /// </summary>
        public void MessageBoxConfigurationLoadedFailed(string scannerFeedback)
        {
            // The scanner's own feedback text goes on a new line under the localized summary. An
            // empty feedback string leaves only a trailing line break.
            formsInteractionService.MessageBox(Properties.Resources.MessageBox_ErrorTitle, Properties.Resources.Loading_ScannerConfigLoadFailed + "\n" + scannerFeedback,
                Properties.Resources.Button_Close, (int) DialogResultNotificationActions.None);
        }

        /// <summary>
        /// Show a message to the user that scanner configurations loaded successfully
        /// </summary>   
        public void MessageBoxConfigurationLoadedSuccessfully(string scannerFeedback)
        {
            formsInteractionService.MessageBox(Properties.Resources.MessageBox_InformationTitle, Properties.Resources.Loading_ScannerConfigLoadSucceed + "\n" + scannerFeedback,
                Properties.Resources.Button_Close, (int)DialogResultNotificationActions.None);
        }

        /// <summary>
        /// Show a message to the user that the scanner device failed to initialize
        /// </summary>  
        public void MessageBoxDeviceInitializationError(string scannerFeedback)
        {
            formsInteractionService.MessageBox(Properties.Resources.MessageBox_ErrorTitle, Properties.Resources.ScanOperation_DeviceErrorDescription + "\n" + scannerFeedback,
                Properties.Resources.Button_Close, (int)DialogResultNotificationActions.None);
        }

        public void MessageBoxRFIDConnectionError()
        {
            formsInteractionService.MessageBox(Properties.Resources.MessageBox_ErrorTitle, Properties.Resources.RFD2000_ErrorConnection,
                Properties.Resources.Button_Close, (int)DialogResultNotificationActions.None);
        }

        public void MessageBoxRFIDScanChargingError()
        {
            formsInteractionService.MessageBox(Properties.Resources.MessageBox_ErrorTitle, Properties.Resources.RFD2000_ErrorScanCharging,
                Properties.Resources.Button_Close, (int)DialogResultNotificationActions.None);
        }

        /// <summary>
        /// A duration of zero or less is ignored, so callers can pass 0 to turn feedback off.
        /// Positive values are passed to Xamarin.Essentials, which reads them as milliseconds.
        /// </summary>
        public void Vibrate(long duration)
        {
            try
            {
                if (duration > 0)
                {
                    Vibration.Vibrate(duration);
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Not supported on non-Android/iOS devices but that's OK.
            }
            catch (Exception)
            {
                // Unknown error but something went wrong but don't crash ... just throw it away
            }
        }

        /// <summary>
        /// These properties return localized text only. The caller decides when to show it, for
        /// example after a setting changes that takes effect only after a restart.
        /// </summary>
        public string MessageRequireRestart => Properties.Resources.Settings_SettingsRequireRestart;

        public string MessageDatawedgeCreated => Properties.Resources.Settings_DatawedgeProfileCreated;

        public string MessageCloseApp => Properties.Resources.Settings_CloseApp;
    }
}
