/*
 * Drives a reader device via the shared MXDevice.MXDeviceInstance and turns its callbacks into
 * scanner events, user messages and cached state. The constructor initialises the device with
 * subclass settings. Connect subscribes the private handlers before handing off to the base
 * connect, and Disconnect removes them. When the connection callback succeeds and scannerInit asks
 * for it, a .cfg asset is read and sent to the device, and the configuration-loaded callback
 * reports the result. After each load step, ResetConfiguration re-enables symbologies and turns
 * off the automatic beep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Zebra.MXDevice;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using System.Diagnostics.CodeAnalysis;
using Evribex.Tracking.Logistic.Mobile.Scanner;
using Evribex.Tracking.Logistic.Mobile.Scanner.Cognex;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner.Cognex
{
    public abstract class BaseRD2ScannerManager : BaseRDScannerManager, IDataManManager, IScanner
    {
        #region Fields

        /// <summary>
        /// Shared initialisation flag; it is cleared on connect and on a successful configuration
        /// load, so the asset is sent only while it stays true.
        /// </summary>
        private readonly IScannerInit scannerInit;
        public int BatteryCharge { get; private set; }

        /// <summary>
        /// Backs the overridden SymbologySettings for the five listed code types, each starting as
        /// null.
        /// </summary>
        private readonly Dictionary<CodeType, bool?> _symbologySettings;

        protected override Dictionary<CodeType, bool?> SymbologySettings => _symbologySettings;

        public event CraddleEventHandler OnCraddleChange;
        /// <summary>
        /// Built from the device's reported type and firmware, e.g. type RFD and firmware 2.0 give
        /// Cognex_RFD_2.0.cfg; subclasses may override it.
        /// </summary>
        protected virtual string ConfigurationFile => "Cognex_" + MXDevice.MXDeviceInstance.DeviceType + "_" +
                                                      MXDevice.MXDeviceInstance.FirmwareVersion + ".cfg";

        /// <summary>
        /// Used as a dictionary key in configuration events; it starts as "File" and becomes
        /// "Asset" once ReadDataManSettingsFromFile gets past its compatibility check.
        /// </summary>
        private string _configurationSource = "File";

        #endregion

        #region Constructors

        protected BaseRD2ScannerManager(ILogger logger, Activity activity,
            IScannerUserNotification scannerUserNotification, IScannerInit scannerInit,
            MXDeviceInitSettings deviceSettings) : base(
            logger, activity, scannerUserNotification)
        {
            this.scannerInit = scannerInit;
            _symbologySettings = new Dictionary<CodeType, bool?>
            {
                {CodeType.Code128, null},
                {CodeType.GS1128, null},
                {CodeType.DataMatrix, null},
                {CodeType.QR, null},
                {CodeType.UPCE, null}
            };
            // The device is initialised at construction, so it already carries these settings
            // before Connect is called.
            MXDevice.MXDeviceInstance.InitDevice(deviceSettings);
        }

        #endregion

        #region Event handlers

        private void OnTriggerError(IReaderDevice m, string errorMessage)
        {
            Logger.LogError("OnTriggerError error. Scanner type: {SCANNERTYPE}. Error: {ERROR}", GetType().Name, errorMessage);
            
            // Only a case-insensitive "Connection Error:" prefix or the exact charging code gets a
            // message box; any other error is only logged. Both dialogs are marshalled to the
            // Xamarin.Forms main thread.
            if (errorMessage.StartsWith("Connection Error:", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    scannerUserNotification.MessageBoxRFIDConnectionError();
                });
            }
            else if (errorMessage.Equals("RFID_CHARGING_COMMAND_NOT_ALLOWED", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    scannerUserNotification.MessageBoxRFIDScanChargingError();
                });
            }


        }
        private void OnConfigurationLoaded(IReaderDevice m, bool result, string errorMessage)
        {
            Logger.LogDebug(GetType().Name + string.Format(":OnConfigurationLoaded {0} - {1}", result, errorMessage));

            // On failure the flag is left as it was, but ResetConfiguration still runs after
            // either outcome.
            if (result)
            {
                scannerInit.RequiresInitialization = false;
                OnEvent?.Invoke(new ScannerEvent(ScannerEventType.ConfigurationLoadSuccessful, new Dictionary<string, string>
                {
                    {_configurationSource, ConfigurationFile}
                }));
            }
            else
            {
                OnEvent?.Invoke(new ScannerEvent(ScannerEventType.ConfigurationLoadFailure, new Dictionary<string, string>
                {
                    {_configurationSource, ConfigurationFile},
                    {"Error", errorMessage}
                }));
            }

            ResetConfiguration();
        }

        private void OnDeviceChargerPresent(IReaderDevice m, string status)
        {
            OnCraddleChange?.Invoke(this, new CraddleEventArgs() {Payload = status});
        }

        /// <summary>
        /// Caches the level pushed by the device; GetBatteryCharge instead reads the device
        /// property directly.
        /// </summary>
        private void OnDeviceBatteryCharge(IReaderDevice m, int level)
        {
            BatteryCharge = level;
        }

        #endregion

        #region Connect disconnet device
        public override void Connect()
        {
            // Returning early while Connecting or Connected also stops the handlers below from
            // being subscribed a second time.
            switch (ConnectionStatus)
            {
                case ScannerConnectionStatus.Connecting:
                    Logger.LogInformation(GetType().Name + ":Connect Skipped -> A connection is still in process");
                    return;
                case ScannerConnectionStatus.Connected:
                    Logger.LogInformation(GetType().Name + ":Connect Skipped -> Cognex device is already connected");
                    return;
            }

            // Handlers are attached before base.Connect() so that the connection callback has a
            // subscriber when it fires.
            MXDevice.MXDeviceInstance.OnConnected += OnDeviceConnected;
            MXDevice.MXDeviceInstance.OnBatteryDeviceLevel += OnDeviceBatteryCharge;
            MXDevice.MXDeviceInstance.OnResults += OnDeviceScanResults;
            MXDevice.MXDeviceInstance.OnChargerPresence += OnDeviceChargerPresent;
            MXDevice.MXDeviceInstance.OnConfigurationLoaded += OnConfigurationLoaded;
            MXDevice.MXDeviceInstance.OnTriggerError += OnTriggerError;
            base.Connect();

            Logger.LogInformation(GetType().Name + ":Connect Establishing connection to the device...");

        }
        public override void Disconnect()
        {
            // Handlers are only removed when the status is not Disconnected, which mirrors the
            // guard in Connect.
            if (ConnectionStatus != ScannerConnectionStatus.Disconnected)
            {
                MXDevice.MXDeviceInstance.OnConnected -= OnDeviceConnected;
                MXDevice.MXDeviceInstance.OnBatteryDeviceLevel -= OnDeviceBatteryCharge;
                MXDevice.MXDeviceInstance.OnResults -= OnDeviceScanResults;
                MXDevice.MXDeviceInstance.OnChargerPresence -= OnDeviceChargerPresent;
                MXDevice.MXDeviceInstance.OnConfigurationLoaded -= OnConfigurationLoaded;
                MXDevice.MXDeviceInstance.OnTriggerError -= OnTriggerError;

                Logger.LogDebug(GetType().Name + ":Disconnect Removed device handlers");
            }

            base.Disconnect();
        }
        #endregion

        public override void Release()
        {
            // Releases the shared device directly, without going through Disconnect.
            MXDevice.MXDeviceInstance.Release();
        }

        #region Connection and initialization

        internal void OnDeviceConnected(IReaderDevice m, bool result, string errorMessage)
        {
            // On failure, Disconnect runs first, so handlers are detached before subscribers see
            // ConnectFailure.
            if (!result)
            {
                Disconnect();
                OnEvent?.Invoke(new ScannerEvent(ScannerEventType.ConnectFailure, new Dictionary<string, string>
                {
                    {"Error", errorMessage}
                }));

                return;
            }

            ConnectionStatus = ScannerConnectionStatus.Connected;

            if (scannerInit.RequiresInitialization)
            {
                Logger.LogInformation($"{GetType().Name}:OnDeviceConnected Loading configuration...");
                // The flag is cleared before loading. If the file is rejected, missing or empty,
                // nothing is sent, but ResetConfiguration still applies symbology and beep
                // settings.
                scannerInit.RequiresInitialization = false;
                UpdateConfiguration(ReadDataManSettingsFromFile());
                ResetConfiguration();
            }
            else
            {
                Logger.LogInformation($"{GetType().Name}:OnDeviceConnected No configuration load needed - beep disabled");
            }
            GetBatteryCharge();

            Logger.LogInformation($"{GetType().Name}:OnDeviceConnected Connection to the device completed");
        }

        private byte[] ReadDataManSettingsFromFile()
        {
            try
            {
                //if asset name contains firmware and type, return the byte array stream
                if (ConfigurationFile.IndexOf(MXDevice.MXDeviceInstance.DeviceType, StringComparison.OrdinalIgnoreCase) < 0
                || ConfigurationFile.IndexOf(MXDevice.MXDeviceInstance.FirmwareVersion, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    Logger.LogInformation(
                        GetType().Name +
                        ":ReadDataManSettingsFromFile" + ConfigurationFile + " was rejected.");

                    OnEvent?.Invoke(new ScannerEvent(ScannerEventType.ConfigurationLoadFailure, new Dictionary<string, string>
                    {
                        {"Filename", ConfigurationFile},
                        {"Error", "Selected file not compatible"}
                    }));

                    return null;
                }

                var data = ReadingByteArrayFromAsset(ConfigurationFile);

                _configurationSource = "Asset";

                // A missing asset raises ConfigurationNotFound and returns null, which
                // UpdateConfiguration then skips.
                if (data == null)
                {
                    Logger.LogInformation(GetType().Name + ":ReadDataManSettingsFromFile" +
                                           string.Format("{0} configuration has not been found", ConfigurationFile));

                    OnEvent?.Invoke(new ScannerEvent(ScannerEventType.ConfigurationNotFound, new Dictionary<string, string>
                    {
                        {_configurationSource, ConfigurationFile},
                        {"Error", "No compatible config found"}
                    }));

                }
                else
                {
                    Logger.LogInformation(GetType().Name +
                                               ":ReadDataManSettingsFromFile {CONFIGFILE} contains {LENGTH} bytes. Sending them to device.",
                                                   ConfigurationFile, data.Length);
                }

                return data;
            }
            catch (Java.Lang.Exception ex)
            {
                Logger.LogError(ex, GetType().Name + ":ReadDataManSettingsFromFile Error updating Cognex with the settings from the configuration file.");

                // Only Java exceptions are logged here; they are rethrown to the caller,
                // OnDeviceConnected.
                throw;
            }


        }

        private void UpdateConfiguration(byte[] data)
        {
            // Null or zero-length data never reaches the device, so no configuration-loaded
            // callback is expected in that case.
            if (data == null || data.Length == 0)
            {
                Logger.LogInformation(GetType().Name + ":UpdateConfiguration Configuration file is empty. No configuration will be sent to device!");
                return;
            }
            MXDevice.MXDeviceInstance.LoadConfiguration(data);
        }

        /// <summary>
        /// Runs after a load is requested and again when the device reports the outcome. Any
        /// symbology or beep values in the loaded file are overwritten.
        /// </summary>
        private void ResetConfiguration()
        {
            SetAllSymbologiesEnabled(true);
            MXDevice.MXDeviceInstance.SetAutomaticBeep(false);

        }

        private byte[] ReadingByteArrayFromAsset(string assetName)
        {
            // Only names at the root of the app assets are matched, exactly and case-sensitively.
            if (!_activity.Assets.List("").Contains(assetName))
                return null;

            using (var br = new BinaryReader(_activity.Assets.Open(assetName)))
            {
                Logger.LogInformation(GetType().Name + ":ReadingByteArrayFromAsset Binary stream found! Reading from the App assets.");

                using (var ms = new MemoryStream())
                {
                    byte[] buff = new byte[4096];
                    int r;

                    // Copies in 4096-byte chunks until Read returns 0; e.g. a 10000-byte asset is
                    // read as 4096, 4096, 1808, then 0.
                    while ((r = br.Read(buff, 0, buff.Length)) != 0)
                    {
                        ms.Write(buff, 0, r);
                    }
                    return ms.ToArray();
                }
            }
        }
        #endregion

        #region ICognexScannerManager

        public void GetIsOnCraddle()
        {
        }

        public override View GetCodeScanConfigView()
        {
            return null;
        }

        #endregion

        public override void StartScanning(ScannerMode scannerMode = ScannerMode.AlwaysListening)
        {
            base.StartScanning(scannerMode);

            Logger.LogDebug(GetType().Name + $":StartScanning StartScanning int: {scannerMode.ToString()} mode");
            

            // AlwaysListening switches to manual trigger and starts scanning at once.
            // TriggerListening only sets presentation mode. Other modes get just the base call.
            switch (scannerMode)
            {
                case ScannerMode.AlwaysListening:
                    MXDevice.MXDeviceInstance.SetTriggerManualMode();
                    MXDevice.MXDeviceInstance.StartScanning();
                    break;
                case ScannerMode.TriggerListening:
                    MXDevice.MXDeviceInstance.SetTriggerPresentationMode();
                    break;
            }
        }

        public override void StopScanning()
        {
            if (IsScanning)
            {
                // Switches back to manual trigger, then blocks the calling thread for half a
                // second before the base stop runs.
                MXDevice.MXDeviceInstance.SetTriggerManualMode();
                
                Task.Delay(TimeSpan.FromSeconds(0.5)).Wait();
            }
            
            base.StopScanning();
        }
        
        public int GetBatteryCharge()
        {
            return MXDevice.MXDeviceInstance.BatteryDeviceLevel;
        }

        public int? GetTemperature()
        {
            return MXDevice.MXDeviceInstance.Temperature;
        }

        public override bool HasCameraCapability()
        {
            return false;
        }

        public override bool HasScanContinuoslyCapability()
        {
            // Continuous scanning is refused only when the device type string equals the name of
            // ZEBRA_RFD2000_RFID.
            if (MXDevice.MXDeviceInstance.DeviceType == ScannerType.ZEBRA_RFD2000_RFID.ToString())
                return false;

            return true;
        }
    }
}
