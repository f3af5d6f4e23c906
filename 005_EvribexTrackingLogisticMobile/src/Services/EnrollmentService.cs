/*
 * Manages the device's enrollment with the backend. Enroll sends an enrollment token through the
 * facade service, stores the returned refresh token in the token Realm and hands both tokens to
 * the authenticated REST client. Unregister can deactivate the device on the backend and then
 * clears the credentials held by both REST clients, and IsDeviceEnrolled reports whether either
 * client still has credentials. ClearAllData is separate: it backs up and wipes the local
 * databases, and keeps the token store unless asked to remove it.
 */
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Model;
using Microsoft.Extensions.Logging;
using Realms;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using IdentityModel.Client;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Mobile.Communication;

namespace Evribex.Tracking.Logistic.Mobile.Services
{
    public class EnrollmentService
    {
        readonly ILogger logger;
        readonly IAppSettingsManager settings;
        readonly IFacadeService httpService;
        readonly LocalStorageManager localStorageManager;
        readonly RealmGate realmGate;
        readonly RealmTokenGate realmTokenGate;
        readonly RealmStockGate realmMovementGate;
        readonly RestClientFactory restClientFactory;

        public EnrollmentService(ILogger<EnrollmentService> logger,
            IAppSettingsManager settings,
            IFacadeService httpService,
            LocalStorageManager localStorageManager,
            RealmGate realmGate,
            RealmTokenGate realmTokenGate,
            RealmStockGate realmMovementGate,
            RestClientFactory restClientFactory
       )
        {
            this.logger = logger;
            this.settings = settings;
            this.httpService = httpService;
            this.localStorageManager = localStorageManager;
            this.realmGate = realmGate;
            this.realmTokenGate = realmTokenGate;
            this.realmMovementGate = realmMovementGate;
            this.restClientFactory = restClientFactory;
        }

        public void ClearAllData(bool removeToken)
        {
            localStorageManager.DisposePreviousDatabase();

            // Each gate backs up its database file before RemoveAll wipes it; the token realm is
            // cleared without a backup and only when removeToken is true.
            realmGate.BackupRealmDatabaseFile();
            // removeToken is passed on here too, so this gate's removal also depends on it.
            realmGate.RemoveAll(removeToken);

            realmMovementGate.BackupRealmDatabaseFile();
            realmMovementGate.RemoveAll();

            if (removeToken)
                realmTokenGate.RemoveAll();
        }

        public async Task Enroll(DeviceEnrollmentExecutionViewModel vm)
        {
            logger.LogInformation("EnrollmentProcess:Enroll Generate request and key pair...");

            vm.Update(Resources.EnrollmentProcess_RequestingEnrollment);
            // Prepare use of Authenticated certificates 
            var kUrls = settings.GetKnownUrlsForToken(vm.EnrollmentToken);
            settings.AddOrUpdateSetting("CommSettingsIdentifier", kUrls.Id);
            settings.SaveSettings();
            httpService.RefreshKnownUrls();

            // Enroll now via the HttpService using the Facade low level. Give it the token
            logger.LogInformation("EnrollmentProcess:Enroll Request Tokens...");

            var resp = await httpService.Enroll(vm.EnrollmentToken);

            //Validate response
            if (resp == null)
                throw new ArgumentNullException(nameof(TokenResponse));

            if (resp.RefreshToken == null)
                throw new ArgumentNullException(nameof(resp.RefreshToken));

            if (resp.AccessToken == null)
                throw new ArgumentNullException(nameof(resp.AccessToken));

            // Persist tokens
            using var realm = await realmTokenGate.GetInstanceAsync();
            await realm.WriteEx(() =>
            {
                // A fixed Id of 1 with update set to true upserts a single row, so re-enrolling
                // replaces the stored refresh token; the access token is not persisted.
                realm.Add(new RToken
                {
                    Id = 1,
                    RefreshToken = resp.RefreshToken
                }, true);
            });

            // Credentials reach the client only after the refresh token has been written, so an
            // exception from the write leaves the client unchanged.
            restClientFactory.Authenticated.SetCurrentCredentials(resp.RefreshToken, resp.AccessToken);
            vm.Success = true;
            logger.LogInformation("EnrollmentProcess:contructor Enrollment: Done, Ok!");
        }

        public async Task Unregister(bool deactivateFromBackend)
        {
            try
            {
                var stackTrace = new StackTrace();
                logger.LogInformation("Unregister method is called!", stackTrace.ToString());

                // Backend errors are caught and logged inside DeactivateDevice, so local
                // credentials are still deleted when the backend call fails.
                if (deactivateFromBackend)
                {
                    await DeactivateDevice();
                }

                DeleteCredentials();

                logger.LogInformation("EnrollmentProcess:Unregister Done, Ok!");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "EnrollmentProcess:Unregister");
                throw;
            }
        }

        public Boolean IsDeviceEnrolled()
        {
            // True when either client holds credentials; Enroll sets only the Authenticated ones,
            // while DeleteCredentials clears both.
            return restClientFactory.Authenticated.HasCredentials || restClientFactory.Certified.HasCredentials;
        }
        
        public void DeleteCredentials()
        {
            try
            {
                // Certified is cleared first; if that throws, the Authenticated credentials remain
                // and the exception is logged and rethrown.
                restClientFactory.Certified.ClearCredentials();
                logger.LogInformation("EnrollmentProcess:DeleteCurrentUsedCertificate Deletes the Certificates from memory in the App...");
                restClientFactory.Authenticated.ClearCredentials();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "EnrollmentProcess:DeleteCurrentUsedCertificate");
                throw;
            }
        }

        private async Task DeactivateDevice()
        {
            logger.LogInformation("EnrollmentProcess:DeactivateDevice Deactivates the device on the Backend...");

            try
            {
                await httpService.DeactivateDevice();
                logger.LogInformation("EnrollmentProcess:DeactivateDevice Device deactivated from the BackEnd, Ok!");
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so Unregister continues to
                // DeleteCredentials.
                logger.LogError(ex, "EnrollmentProcess:DeactivateDevice Unregister error!! ");
            }
        }
    }
}
