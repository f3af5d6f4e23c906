/*
 * Drives the enrollment progress page. Enroll clears any active user and then hands this view
 * model to EnrollmentService.Enroll. Update offers a thread-safe way to set the progress text, and
 * known failure codes become ErrorMessage keys for the view. Running is cleared only when
 * enrollment finishes without an exception. GoMenuCommand leaves the page afterwards and resets
 * navigation if the device is still not enrolled.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using Sentry;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Services;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class DeviceEnrollmentExecutionViewModel : BasePageViewModel
    {
        private bool running;
        private bool success;
        private string status = string.Empty;
        private string errorMessage = string.Empty;
        private readonly EnrollmentService enrollmentService;

        public string EnrollmentToken { get; set; } = string.Empty;

        public DeviceEnrollmentExecutionViewModel(EnrollmentService enrollmentService, ILogger<DeviceEnrollmentExecutionViewModel> logger) : base(logger)
        {
            // The command is bound to DoGoMenuCommand, which decides where navigation goes based
            // on the enrollment state.
            GoMenuCommand = new SimpleCommand(DoGoMenuCommand);
            this.enrollmentService = enrollmentService;
        }

        public string ExecutionStatus
        {
            get => status;
            set => SetProperty(ref status, value);
        }

        public bool Running
        {
            get => running;
            set => SetProperty(ref running, value);
        }

        public bool Success
        {
            get => success;
            set => SetProperty(ref success, value);
        }
        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }        
        public SimpleCommand GoMenuCommand { get; private set; }

        /// <summary>
        /// Safe to call from a background thread because the assignment is queued onto the main
        /// thread. It returns before ExecutionStatus actually changes.
        /// </summary>
        public void Update(string status)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                ExecutionStatus = status;
                RaiseCurrentPropertyChanged(nameof(ExecutionStatus));
            });
        }

        /// <summary>
        /// Any exception is caught here, so callers always see the task complete. The outcome shows
        /// up in Running and ErrorMessage.
        /// </summary>
        public async Task Enroll()
        {
            try
            {
                //boot being sure none user is active here
                AppContext.CurrentActiveUser = null;

                // The view model itself is passed, so the service can work with its properties and
                // Update.
                await enrollmentService.Enroll(this);

                Running = false;
            }
            catch (EnrollmentException ex)
            {
                // Each recognised error code is copied into ErrorMessage as the same string. An
                // unrecognised code is only logged and leaves ErrorMessage as it was.
                if (ex.ErrorCode == "InvalidActivationCode")
                {
                    ErrorMessage = "InvalidActivationCode";
                    Logger.LogError(ex, "DeviceEnrollmentExecutionViewModel:Enroll Enrollment failed. The enrollment key has expired.");
                } 
                else if (ex.ErrorCode == "DeviceNotFound")
                {
                    ErrorMessage = "DeviceNotFound";
                    Logger.LogError(ex, "DeviceEnrollmentExecutionViewModel:Enroll Enrollment failed. Device not found. Invalid token.");
                }
                else if (ex.ErrorCode == "EnrollmentNotAllowedInSubscription")
                {
                    ErrorMessage = "EnrollmentNotAllowedInSubscription";
                    Logger.LogError(ex, "DeviceEnrollmentExecutionViewModel:Enroll Enrollment failed. Subscription is deleted. Cannot enroll.");
                }
                else if (ex.ErrorCode == "MaxDeviceQuotaReached")
                {
                    ErrorMessage = "MaxDeviceQuotaReached";
                    Logger.LogError(ex, "DeviceEnrollmentExecutionViewModel:Enroll Enrollment failed. MaxDeviceQuotaReached.");
                }
                else
                {
                    Logger.LogError(ex, "DeviceEnrollmentExecutionViewModel:Enroll Enrollment failed.");
                }
            }
            catch (Exception exception)
            {
                // Only a message exactly matching this text maps to CertificatePinningError. Every
                // other failure is logged and leaves ErrorMessage unchanged.
                if (exception?.Message == "Pin verification failed") {
                    ErrorMessage = "CertificatePinningError";
                }                
                Logger.LogError(exception, "DeviceEnrollmentExecutionViewModel:Enroll Enrollment failed");
            }    
        }

        /// <summary>
        /// Runs as async void from the command, so no caller awaits it. A device still not enrolled
        /// goes back with a Reset transition, and an enrolled one pops to the navigation root.
        /// </summary>
        private async void DoGoMenuCommand()
        {
            if (!enrollmentService.IsDeviceEnrolled())
            {
                await NavigationService.Pop(TransitionType.Reset);
                return;
            }

            await NavigationService.PopToRoot();
        }
    }
}
