/*
 * Adapts the shared reader singleton MXDevice.MXDeviceInstance to the app's scanner-manager base
 * class. The constructor initialises the device with settings from a subclass. Connect attaches
 * handlers to the singleton's events before handing off to the base connect, and Disconnect
 * removes the same handlers. If a connection succeeds while the shared IScannerInit still asks for
 * initialisation, a configuration file named after device type and firmware is read from the app
 * assets and sent to the device, and the load result is reported through OnEvent. Starting and
 * stopping a scan switches the device's trigger mode, and battery, temperature and cradle status
 * are passed through.
 */
using System.Collections.Generic;
using Android.App;
using Microsoft.Extensions.Logging;
using Evribex.Cognex.MXDevice;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Scanner.Cognex;
using Evribex.Tracking.Logistic.Mobile.Scanner;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner.Cognex
{
    using global::Android.Content.Res;

    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Android.Content;
    /// <summary>
    /// Generic implementation for Cognex devices (MX100, MX50, Memor 10)
    /// </summary>
    public abstract class BaseCognexDeviceScannerManager : BaseCognexScannerManager, IDataManManager
    {
        /// <summary>
        /// Its RequiresInitialization flag decides whether a successful connect pushes the
        /// configuration file. The flag is cleared both when the push starts and when a load
        /// succeeds.
        /// </summary>
        private readonly IScannerInit scannerInit;

        /// <summary>
        /// Holds the last level pushed through OnBatteryDeviceLevel. GetBatteryCharge reads the
        /// device property instead, so the two values can differ.
        /// </summary>
        public int BatteryCharge { get; private set; }

        /// <summary>
        /// Holds the five supported code types, each starting as null.
        /// </summary>
        private readonly Dictionary<CodeType, bool?> _symbologySettings;
        protected override Dictionary<CodeType, bool?> SymbologySettings => this._symbologySettings;

        /// <summary>
        /// Example: device type "MX100" with firmware "5.4" gives "Cognex_MX100_5.4.cfg".
        /// ReadDataManSettingsFromFile accepts only names containing both values, and subclasses
        /// may return a different name.
        /// </summary>
        protected virtual string ConfigurationFile => $"Cognex_{MXDevice.MXDeviceInstance.DeviceType}_{MXDevice.MXDeviceInstance.FirmwareVersion}.cfg";

        /// <summary>
        /// Used as the key of the file name in load events. It becomes "Asset" once
        /// ReadDataManSettingsFromFile looks in the assets, and nothing sets it back.
        /// </summary>
        private string _configurationSource = "File";

        protected BaseCognexDeviceScannerManager(ILogger logger, Activity activity, IScannerUserNotification scannerUserNotification, IScannerInit scannerInit, MXDeviceInitSettings deviceSettings) : base(logger, activity, scannerUserNotification)
        {
            this.scannerInit = scannerInit;
            this._symbologySettings = new Dictionary<CodeType, bool?>
            {
                { CodeType.QRCode, null},
                { CodeType.Code128, null},
                { CodeType.Code39,  null},
                { CodeType.DataMatrix,  null},
                { CodeType.RSS,  null},
            };
            // The device is initialised before any handler is attached. Events it raises before
            // Connect therefore reach none of this manager's handlers.
            MXDevice.MXDeviceInstance.InitDevice(deviceSettings);
        }

        private void OnTriggerError(IReaderDevice m, string errorMessage)
        {
            Logger.LogError("OnTriggerError error. Scanner Type: {SCANNERTYPE}. Error: {ERROR}", this.GetType().Name, errorMessage);
        }

        private void OnConfigurationLoaded(IReaderDevice m, bool result, string errorMessage)
        {
            Logger.LogDebug(this.GetType().Name + string.Format(":OnConfigurationLoaded {0} - {1}", result, errorMessage));

            if (result)
            {
                this.scannerInit.RequiresInitialization = false;
                // Example payload: { "Asset": "Cognex_MX100_5.4.cfg" }. The error branch adds the
                // device message under "Error".
                this.OnEvent?.Invoke(new ScannerEvent(ScannerEventType.CognexConfigFileLoaded, new Dictionary<string, string> { { this._configurationSource, this.ConfigurationFile } }));
            }
            else
            {
                this.OnEvent?.Invoke(new ScannerEvent(ScannerEventType.CognexConfigFileLoadError, new Dictionary<string, string> { { this._configurationSource, this.ConfigurationFile }, { "Error", errorMessage } }));
            }

            // Runs on success and on failure, so symbologies are re-enabled and automatic beep
            // turned off after every load result.
            this.ResetConfiguration();
        }

        public event CraddleEventHandler OnCraddleChange;

        private void OnDeviceChargerPresent(IReaderDevice m, string status)
        {
            OnCraddleChange?.Invoke(this, new CraddleEventArgs {Payload = status});
        }


        private void OnDeviceBatteryCharge(IReaderDevice m, int level)
        {
            BatteryCharge = level;
        }


        /// <summary>
        /// Returns early while connecting or connected. This stops handlers being attached twice,
        /// which would make each of them run twice per event.
        /// </summary>
        public override void Connect()
        {
            switch (this.ConnectionStatus)
            {
                case ScannerConnectionStatus.Connecting:
                    this.Logger.LogInformation(this.GetType().Name + ":Connect Skipped -> A connection is still in process");
                    return;
                case ScannerConnectionStatus.Connected:
                    this.Logger.LogInformation(this.GetType().Name + ":Connect Skipped -> Cognex device is already connected");
                    return;
            }

            // Handlers are attached before base.Connect, so a connection result raised while it
            // runs is not missed.
            MXDevice.MXDeviceInstance.OnConnected += new ConnectionHandler(this.OnDeviceConnected);

            MXDevice.MXDeviceInstance.OnBatteryDeviceLevel += new BatteryDeviceLevelHandler(this.OnDeviceBatteryCharge);
            MXDevice.MXDeviceInstance.OnResults += new ResultsHandler(this.OnDeviceScanResults);
            MXDevice.MXDeviceInstance.OnChargerPresence += new ChargerPresenceHandler(this.OnDeviceChargerPresent);
            MXDevice.MXDeviceInstance.OnConfigurationLoaded += new ConfigurationLoadHandler(this.OnConfigurationLoaded);
            MXDevice.MXDeviceInstance.OnTriggerError += new TriggerErrorHandler(this.OnTriggerError);

            base.Connect();

            this.Logger.LogInformation(this.GetType().Name + ":Connect Establishing connection to the device...");
        }

        public override void Disconnect()
        {
            // Removing a delegate built fresh from the same method still detaches the earlier one,
            // because C# matches delegates by target and method. base.Disconnect runs in every
            // case.
            if (this.ConnectionStatus != ScannerConnectionStatus.Disconnected)
            {
                MXDevice.MXDeviceInstance.OnConnected -= new ConnectionHandler(this.OnDeviceConnected);

                MXDevice.MXDeviceInstance.OnBatteryDeviceLevel -= new BatteryDeviceLevelHandler(this.OnDeviceBatteryCharge);
                MXDevice.MXDeviceInstance.OnResults -= new ResultsHandler(this.OnDeviceScanResults);
                MXDevice.MXDeviceInstance.OnChargerPresence -= new ChargerPresenceHandler(this.OnDeviceChargerPresent);
                MXDevice.MXDeviceInstance.OnConfigurationLoaded -= new ConfigurationLoadHandler(this.OnConfigurationLoaded);
                MXDevice.MXDeviceInstance.OnTriggerError -= new TriggerErrorHandler(this.OnTriggerError);

                this.Logger.LogDebug(this.GetType().Name + ":Disconnect Removed device handlers");
            }

            base.Disconnect();
        }


        public override void Release()
        {
            MXDevice.MXDeviceInstance.Release();
        }


        /// <summary>
        /// On failure it calls Disconnect, which detaches the handlers while the status is not
        /// Disconnected, and then raises NotDetected with the device's message.
        /// </summary>
        internal void OnDeviceConnected(IReaderDevice m, bool result, string errorMessage)
        {
            if (result)
            {
                this.ConnectionStatus = ScannerConnectionStatus.Connected;

                if (this.scannerInit.RequiresInitialization)
                {
                    this.Logger.LogInformation(this.GetType().Name + ":OnDeviceConnected Loading configuration...");
                    // The flag is cleared before the file is read, so a missing or rejected file
                    // is not retried on the next connect. OnConfigurationLoaded clears it again on
                    // success.
                    this.scannerInit.RequiresInitialization = false;
                    // ReadDataManSettingsFromFile may return null, which UpdateConfiguration
                    // ignores. ResetConfiguration then runs straight away, and again when the load
                    // result arrives.
                    UpdateConfiguration(ReadDataManSettingsFromFile());
                    this.ResetConfiguration();
                }
                else
                {
                    this.Logger.LogInformation(this.GetType().Name + ":OnDeviceConnected No configuration load needed - beep disabled");
                }

                // get battery status
                GetBatteryCharge();
                this.Logger.LogInformation(this.GetType().Name + ":OnDeviceConnected Connection to the device completed");
            }
            else
            {
                Disconnect();
                this.OnEvent?.Invoke(new ScannerEvent(ScannerEventType.NotDetected, new Dictionary<string, string> { { "Error", errorMessage } }));
            }
        }

        /// <summary>
        /// Returns the configuration bytes. It returns null with CognexConfigFileLoadError when the
        /// name lacks device type or firmware, and null with CognexConfigFileNotFound when no such
        /// asset exists. Java exceptions are logged and rethrown.
        /// </summary>
        byte[] ReadDataManSettingsFromFile()
        {
            try
            {
                // Case is ignored. Example: "Cognex_MX100_4.0.cfg" on a device reporting firmware
                // "5.4" fails the second check and is rejected.
                if (this.ConfigurationFile.IndexOf(MXDevice.MXDeviceInstance.DeviceType, System.StringComparison.OrdinalIgnoreCase) < 0 || this.ConfigurationFile.IndexOf(MXDevice.MXDeviceInstance.FirmwareVersion, System.StringComparison.OrdinalIgnoreCase) < 0)
                {
                    this.Logger.LogInformation(this.GetType().Name + ":ReadDataManSettingsFromFile" + this.ConfigurationFile + " was rejected.");
                    this.OnEvent?.Invoke(new ScannerEvent(ScannerEventType.CognexConfigFileLoadError, new Dictionary<string, string>{{"Filename", this.ConfigurationFile}, {"Error", "Selected file not compatible"}}));

                    return null;
                }

                this.GetScannerType().GetAttribute<Evribex.Tracking.Logistic.Mobile.Enums.ConfigurationPath>();
                var assetFile = this.ReadingByteArrayFromAsset(this.ConfigurationFile);
                // The source switches to "Asset" before it is known whether the file exists, so
                // the not-found event also carries the "Asset" key.
                _configurationSource = "Asset";

                if (assetFile == null)
                {
                    this.Logger.LogInformation(this.GetType().Name + ":ReadDataManSettingsFromFile" + $"{this.ConfigurationFile} configuration has not been found");
                    this.OnEvent?.Invoke(new ScannerEvent(ScannerEventType.CognexConfigFileNotFound, new Dictionary<string, string> { { _configurationSource, this.ConfigurationFile }, { "Error", "No compatible config found" } }));
                }
                else
                {
                    this.Logger.LogInformation(this.GetType().Name + ":ReadDataManSettingsFromFile {CONFIGFILE} contains {LENGTH} bytes. Sending them to device.", this.ConfigurationFile, assetFile.Length);
                }

                return assetFile;
            }
            catch (Java.Lang.Exception e)
            {
                this.Logger.LogError(e, this.GetType().Name + ":ReadDataManSettingsFromFile Error updating Cognex with the settings from the configuration file.");
                throw;
            }
        }

        private void UpdateConfiguration(byte[] data)
        {
            // Null and zero-length data are both skipped, so no load is started and no
            // OnConfigurationLoaded is expected.
            if (data == null || data.Length == 0)
            {
                this.Logger.LogInformation(this.GetType().Name + ":UpdateConfiguration Configuration file is empty. No configuration will be sent to device!");
                return;
            }
            MXDevice.MXDeviceInstance.LoadConfiguration(data);
        }

        private void ResetConfiguration()
        {
            this.SetAllSymbologiesEnabled(true);
            MXDevice.MXDeviceInstance.SetAutomaticBeep(false);
        }


        /// <summary>
        /// Lists only the asset root, using an empty path, and needs an exact name match. A missing
        /// name returns null before Open is reached.
        /// </summary>
        byte[] ReadingByteArrayFromAsset(string assetName)
        {
            if (!((Context)this._activity).Assets.List("").Contains(assetName))
            {
                return null;
            }

            byte[] bytes;

            using (var br = new BinaryReader(((Context)this._activity).Assets.Open(assetName)))
            {
                this.Logger.LogInformation(this.GetType().Name + ":ReadingByteArrayFromAsset Binary stream found! Reading from the App assets.");
                using (var ms = new MemoryStream())
                {
                    var buffer = new byte[4096];
                    int read;
                    // Copies in 4096-byte chunks until Read returns 0. Example: a 10000-byte asset
                    // takes reads of 4096, 4096 and 1808 bytes.
                    while ((read = br.Read(buffer, 0, buffer.Length)) != 0)
                        ms.Write(buffer, 0, read);
                    bytes = ms.ToArray();
                }
            }

            return bytes;
        }

        public void GetIsOnCraddle()
        {
            
        }

        public override Xamarin.Forms.View GetCodeScanConfigView()
        {
            return null;
        }



        /// <summary>
        /// One-shot mode switches to manual trigger and then starts a scan. Continuous mode only
        /// switches to presentation mode and makes no StartScanning call. Any other mode does
        /// nothing beyond the base call.
        /// </summary>
        public override void StartScanning(ScannerMode scannerMode = ScannerMode.OneShot)
        {
            base.StartScanning(scannerMode);

            this.Logger.LogDebug(this.GetType().Name + ":StartScanning StartScanning int: " + scannerMode.ToString() + " mode");
            switch (scannerMode)
            {
                case ScannerMode.OneShot:

                    // Change trigger mode
                    MXDevice.MXDeviceInstance.SetTriggerManualMode();

                    // Start scan
                    MXDevice.MXDeviceInstance.StartScanning();
                    break;
                case ScannerMode.Continuous:
                    MXDevice.MXDeviceInstance.SetTriggerPresentationMode();
                    break;
            }
        }

        public override void StopScanning()
        {
            // The trigger returns to manual only while scanning. The 500 ms wait blocks the
            // calling thread before base.StopScanning runs.
            if (this.IsScanning)
            {
                MXDevice.MXDeviceInstance.SetTriggerManualMode();
                Task.Delay(500).Wait();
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
            // Returns true for every device type string except the name of
            // ScannerType.Intermec_SR61.
            return MXDevice.MXDeviceInstance.DeviceType != Tracking.Logistic.Mobile.Enums.ScannerType.Intermec_SR61.ToString() ? true : false;
        }
    }
}
