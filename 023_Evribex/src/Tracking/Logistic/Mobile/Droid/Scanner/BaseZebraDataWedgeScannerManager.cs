/*
 * Drives a Zebra scanner through DataWedge broadcast intents rather than through a direct device
 * API. During construction it asks DataWedge for its profile list. ConfigBroadcastReceived handles
 * the reply: it either builds and configures the PROFILE_NAME profile and asks for an app restart,
 * or it ties the app to the profile that already exists. Connect switches DataWedge to that
 * profile, selects the scanner by ScannerIdentifier and registers ZebraReceiver, which turns each
 * scan broadcast into a CodeScanCompletedEventArgs for OnScanEvent. StartScanning and StopScanning
 * press and release the soft trigger, and in Continue mode the receiver presses the trigger again
 * after every scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

using ZebraApplication = Android.App.Application;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{

    public abstract class BaseZebraDataWedgeScannerManager : BaseAndroidScannerManager
    {
        /// <summary>
        /// One instance serves every Connect/Disconnect cycle; its own flag keeps repeated calls
        /// from registering or unregistering it twice.
        /// </summary>
        private readonly ZebraReceiver _receiver;
        private readonly IRestarter restarter;

        /// <summary>
        /// One-shot receiver for the profile-list reply. It unregisters itself after the first
        /// RESULT_ACTION broadcast it gets.
        /// </summary>
        private class ConfigBroadcastReceived : BroadcastReceiver
        {
            readonly BaseZebraDataWedgeScannerManager _scanner;

            public ConfigBroadcastReceived(BaseZebraDataWedgeScannerManager scanner)
            {
                _scanner = scanner;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // A reply without the profile-list extra is treated the same as a list that lacks
                // PROFILE_NAME, so either case leads to profile creation.
                var receivedProfiles = intent.HasExtra("com.symbol.datawedge.api.RESULT_GET_PROFILES_LIST") && intent.GetStringArrayExtra("com.symbol.datawedge.api.RESULT_GET_PROFILES_LIST").Any(p => p == PROFILE_NAME);
                if (!receivedProfiles)
                {
                    _scanner.CreateDefaultBriveriaProfile();
                }
                else
                {
                    _scanner.AssociateAppToProfile();
                }
                // Unregistering here makes the check run once per manager instance; a later reply
                // is not handled.
                _scanner._activity.UnregisterReceiver(this);
            }
        }

        private class ZebraReceiver : BroadcastReceiver
        {
            private readonly Activity _activity;
            private readonly BaseZebraDataWedgeScannerManager _scanner;
            private bool _registered;

            public ZebraReceiver(Activity activity, BaseZebraDataWedgeScannerManager scanner)
            {
                _activity = activity;
                _scanner = scanner;
                _registered = false;
            }

            /// <summary>
            /// Calling Register twice is a no-op. The filter listens only for the custom action
            /// that the profile's intent output is set to send.
            /// </summary>
            internal void Register()
            {
                if (_registered)
                {
                    return;
                }

                var intentFilter = new IntentFilter();
                intentFilter.AddAction(BRIVERIA_INTENT_ACTION);
                _activity.RegisterReceiver(this, intentFilter);
                _registered = true;
            }

            /// <summary>
            /// Unregister is a no-op when not registered, so Disconnect without a prior Connect
            /// does not throw from here.
            /// </summary>
            internal void Unregister()
            {
                if (!_registered)
                {
                    return;
                }

                _activity.UnregisterReceiver(this);
                _registered = false;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // Every broadcast that reaches this receiver keeps the device awake, even one with
                // another action.
                _scanner.ResetDeviceSleepTimeout();
                if (intent.Action == BRIVERIA_INTENT_ACTION)
                {
                    var source = intent.GetStringExtra(SCAN_INTENT_SOURCE);
                    var code = intent.GetStringExtra(SCAN_INTENT_CODE);
                    var symbology = intent.GetStringExtra(SCAN_INTENT_LABELTYPE);

                    // DataWedge scans are always reported as Success with an empty Error, because
                    // this path gives no good/bad read flag.
                    var args = new CodeScanCompletedEventArgs
                    {
                        Code = code,
                        Status = CodeScanCompletedStatus.Success,
                        TypeData = symbology.Replace("LABEL-TYPE-", "").ToUpper(),
                        Error = string.Empty
                    };

                    var showCode = true;
                    // With 1D symbols off, only DATAMATRIX, DOTCODE and QRCODE pass after the
                    // prefix is stripped; every other type is silently dropped.
                    if (!_scanner.Enable1DSymbols)
                    {
                        switch (args.TypeData)
                        {
                            case "DATAMATRIX":
                            case "DOTCODE":
                            case "LABAL-TYPE-DOTCODE":
                            case "QRCODE":
                                // show code normally
                                break;
                            default:
                                // Ignore this symbol
                                showCode = false;
                                break;
                        }
                    }

                    if (showCode)
                    {
                        _scanner.OnScanEvent?.Invoke(_scanner, args);
                    }

                    // The trigger is pressed again even when the code was filtered out, so
                    // continuous scanning goes on after an ignored symbol.
                    if (_scanner.ScannerMode == ScannerMode.Continue)
                    {
                        _scanner.ExecuteSoftTriggerAction("START_SCANNING");
                    }
                }
            }
        }

        private const string BRIVERIA_INTENT_ACTION = "com.briveria.datawedge.ACTION";
        private const string SCAN_INTENT_SOURCE = "com.symbol.datawedge.source";
        private const string SCAN_INTENT_LABELTYPE = "com.symbol.datawedge.label_type";
        private const string SCAN_INTENT_CODE = "com.symbol.datawedge.data_string";
        /// <summary>
        /// Every DataWedge command is sent with this one action; the extra key (SWITCH_PROFILE,
        /// SOFT_SCAN_TRIGGER, SET_CONFIG, ...) selects the command.
        /// </summary>
        private const string SCAN_ACTION = "com.symbol.datawedge.api.ACTION";
        private const string SWITCH_PROFILE = "com.symbol.datawedge.api.SWITCH_TO_PROFILE";
        private const string SOFT_SCAN_TRIGGER = "com.symbol.datawedge.api.SOFT_SCAN_TRIGGER";
        private const string SET_CONFIG = "com.symbol.datawedge.api.SET_CONFIG";
        private const string NOTIFICATION_ACTION = "com.symbol.datawedge.api.NOTIFICATION_ACTION";
        private const string CREATE_PROFILE = "com.symbol.datawedge.api.CREATE_PROFILE";
        private const string DELETE_PROFILE = "com.symbol.datawedge.api.DELETE_PROFILE";

        private const string PROFILE_NAME = "Briveria";

        /// <summary>
        /// These settings are kept locally only; nothing in this class sends them to DataWedge.
        /// </summary>
        private readonly Dictionary<CodeType, bool> _symbols = new Dictionary<CodeType, bool>();
        private ScannerConnectionStatus _status = ScannerConnectionStatus.Disconnected;

        /// <summary>
        /// Set by StartScanning so that StopScanning sends STOP_SCANNING only after a matching
        /// start.
        /// </summary>
        private bool _softTriggerRunning;

        /// <summary>
        /// The profile check starts before restarter is assigned. CreateDefaultBriveriaProfile uses
        /// restarter, so it relies on the result arriving after the constructor returns.
        /// </summary>
        protected BaseZebraDataWedgeScannerManager(ILogger logger, Activity activity, IScannerUserNotification scannerUserNotification, IRestarter restarter) :
            base(logger, activity, scannerUserNotification)
        {
            _receiver = new ZebraReceiver(_activity, this);
            VerifyBriveriaProfile();
            this.restarter = restarter;
        }

        public override ScannerConnectionStatus ConnectionStatus
        {
            get => _status;
            set => _status = value;
        }

        public override void Connect()
        {
            // The broadcasts are fire-and-forget, so the status moves from Connecting to Connected
            // in the same call without waiting for any answer from DataWedge.
            _status = ScannerConnectionStatus.Connecting;
            Logger.LogDebug("ZebraDataWedgeScannerManager:Connect Connecting, switching to Briveria profile");
            Intent i = new Intent();
            i.SetAction(SCAN_ACTION);
            i.PutExtra(SWITCH_PROFILE, PROFILE_NAME);
            _activity.SendBroadcast(i);

            // Runs after the profile switch, so the scanner selection updates the profile that
            // DataWedge was just told to use.
            SelectScanner(ScannerIdentifier);
            _receiver.Register();
            Logger.LogDebug("ZebraDataWedgeScannerManager:Connect Connected, registered for status changes");
            _status = ScannerConnectionStatus.Connected;
        }

        public override void Disconnect()
        {
            // Only the receiver is removed; the profile stays active, and no STOP_SCANNING trigger
            // is sent.
            _receiver.Unregister();
            _status = ScannerConnectionStatus.Disconnected;
            Logger.LogDebug("ZebraDataWedgeScannerManager:Disconnect Disconnect");
        }

        public override void Release()
        {
            // Nothing to do here
        }

        public override void StartScanning(ScannerMode scannerMode = ScannerMode.Single)
        {
            base.StartScanning(scannerMode);
            // ZebraReceiver reads ScannerMode after each scan to decide whether to press the
            // trigger again, so it must be set before the first result can arrive.
            ScannerMode = scannerMode;
            ExecuteSoftTriggerAction("START_SCANNING");

            _softTriggerRunning = true;
        }

        public override void StopScanning()
        {
            base.StopScanning();

            if (_softTriggerRunning)
            {
                // The flag is cleared even when no trigger was running, which keeps a second
                // StopScanning call from sending another STOP_SCANNING.
                ExecuteSoftTriggerAction("STOP_SCANNING");
            }

            _softTriggerRunning = false;
        }

        public override void SetAllSymbologiesEnabled(bool enabled)
        {
            // nothing to do here
        }

        /// <remarks>Nothing is here for now yet on Scanner side.</remarks>
        public override void SetSymbologyEnabled(CodeType symbology, bool enabled)
        {
            if (!_symbols.ContainsKey(symbology))
            {
                _symbols.Add(symbology, enabled);
            }
            else
            {
                _symbols[symbology] = enabled;
            }
        }

        public override View GetCodeScanConfigView()
        {
            return null;
        }

        #region DataWedge profile management

        /// <summary>
        /// The result receiver is registered before the query is sent, so the reply cannot arrive
        /// while no receiver is listening.
        /// </summary>
        private void VerifyBriveriaProfile()
        {
            var receiver = new ConfigBroadcastReceived(this);
            var filter = new IntentFilter("com.symbol.datawedge.api.RESULT_ACTION");
            filter.AddCategory(Intent.CategoryDefault);
            _activity.RegisterReceiver(receiver, filter);
            var scanIntent = new Intent();
            scanIntent.SetAction(SCAN_ACTION);
            scanIntent.PutExtra("com.symbol.datawedge.api.GET_PROFILES_LIST", "");
            _activity.SendBroadcast(scanIntent);
        }

        /// <summary>
        /// Sends the SET_CONFIG commands in order: create the profile if it is missing, route scans
        /// to the intent plugin, turn keystroke output off, then configure the BARCODE plugin.
        /// After that it associates the app and asks for a restart. Each step is a separate
        /// broadcast to the same profile name.
        /// </summary>
        private void CreateDefaultBriveriaProfile()
        {
            CreateDataWedgeProfile();

            Bundle bundleIntent = new Bundle();
            bundleIntent.PutString("PLUGIN_NAME", "INTENT");
            bundleIntent.PutString("RESET_CONFIG", "true");
            Bundle intentProps = new Bundle();
            intentProps.PutString("intent_output_enabled", "true");
            intentProps.PutString("intent_action", BRIVERIA_INTENT_ACTION);
            // Intent delivery is set to "2", and the action must match BRIVERIA_INTENT_ACTION so
            // that ZebraReceiver gets the scans.
            intentProps.PutString("intent_delivery", "2");
            bundleIntent.PutBundle("PARAM_LIST", intentProps);
            CreateDataWedgeProfile("UPDATE", "PLUGIN_CONFIG", bundleIntent);

            bundleIntent = new Bundle();
            bundleIntent.PutString("PLUGIN_NAME", "KEYSTROKE");
            bundleIntent.PutString("RESET_CONFIG", "true");
            intentProps = new Bundle();
            intentProps.PutString("keystroke_output_enabled", "false");
            bundleIntent.PutBundle("PARAM_LIST", intentProps);
            CreateDataWedgeProfile("UPDATE", "PLUGIN_CONFIG", bundleIntent);

            // RESET_CONFIG is not set for BARCODE, unlike the two plugins above. The decoders set
            // to true are code128, datamatrix, dotcode, ean13, qrcode and upca; the others listed
            // are set to false.
            bundleIntent = new Bundle();
            bundleIntent.PutString("PLUGIN_NAME", "BARCODE");
            intentProps = new Bundle();
            intentProps.PutString("scanner_input_enabled", "true");
            // The same identifier is used again by SelectScanner on every Connect.
            intentProps.PutString("scanner_selection_by_identifier", ScannerIdentifier);
            intentProps.PutString("beam_timer", "0");
            intentProps.PutString("aim_type", "5");
            intentProps.PutString("aim_timer", "0");
            intentProps.PutString("different_barcode_timeout", "0");
            intentProps.PutString("same_barcode_timeout", "1000");
            intentProps.PutString("decode_audio_feedback_uri", "");
            intentProps.PutString("decode_haptic_feedback", "false");
            intentProps.PutString("decoder_australian_postal", "false");
            intentProps.PutString("decoder_aztec", "false");
            intentProps.PutString("decoder_canadian_postal", "false");
            intentProps.PutString("decoder_chinese_2of5", "false");
            intentProps.PutString("decoder_codabar", "false");
            intentProps.PutString("decoder_code11", "false");
            intentProps.PutString("decoder_code128", "true");
            intentProps.PutString("decoder_code39", "false");
            intentProps.PutString("decoder_code93", "false");
            intentProps.PutString("decoder_d2of5", "false");
            intentProps.PutString("decoder_datamatrix", "true");
            intentProps.PutString("decoder_dotcode", "true");
            intentProps.PutString("decoder_ean13", "true");
            intentProps.PutString("decoder_ean8", "false");
            intentProps.PutString("decoder_gs1_databar", "false");
            intentProps.PutString("decoder_gs1_databar_lim", "false");
            intentProps.PutString("decoder_gs1_databar_exp", "false");
            intentProps.PutString("decoder_i2of5", "false");
            intentProps.PutString("decoder_japanese_postal", "false");
            intentProps.PutString("decoder_korean_3of5", "false");
            intentProps.PutString("decoder_mailmark", "false");
            intentProps.PutString("decoder_matrix_2of5", "false");
            intentProps.PutString("decoder_maxicode", "false");
            intentProps.PutString("decoder_micropdf", "false");
            intentProps.PutString("decoder_microqr", "false");
            intentProps.PutString("decoder_msi", "false");
            intentProps.PutString("decoder_pdf417", "false");
            intentProps.PutString("decoder_qrcode", "true");
            intentProps.PutString("decoder_signature", "false");
            intentProps.PutString("decoder_tlc39", "false");
            intentProps.PutString("decoder_trioptic39", "false");
            intentProps.PutString("decoder_uk_postal", "false");
            intentProps.PutString("decoder_upca", "true");
            intentProps.PutString("decoder_upce0", "false");
            intentProps.PutString("decoder_upce1", "false");
            intentProps.PutString("decoder_us4state", "false");
            intentProps.PutString("decoder_usplanet", "false");
            intentProps.PutString("decoder_uspostnet", "false");

            bundleIntent.PutBundle("PARAM_LIST", intentProps);
            CreateDataWedgeProfile("UPDATE", "PLUGIN_CONFIG", bundleIntent);

            AssociateAppToProfile();

            restarter.RestartWithOkDisplayMessage("Resources.Settings_SettingsRequireRestart", "Briveria Zebra Profile has been created", "Resources.Settings_CloseApp");
        }

        /// <summary>
        /// Uses UPDATE mode to bind this package, together with the current activity name, to the
        /// profile through APP_LIST.
        /// </summary>
        private void AssociateAppToProfile()
        {
            Bundle bMain = new Bundle();
            bMain.PutString("PROFILE_NAME", PROFILE_NAME);
            bMain.PutString("PROFILE_ENABLED", "true");
            bMain.PutString("CONFIG_MODE", "UPDATE");
            Bundle bConfig = new Bundle();
            bConfig.PutString("PACKAGE_NAME", ZebraApplication.Context.PackageName);   //Associate the profile with BriveriaApp
            bConfig.PutStringArray("ACTIVITY_LIST", new string[] { GetActivityName() });
            bMain.PutParcelableArray("APP_LIST", new Bundle[] { bConfig });
            Intent i = new Intent();
            i.SetAction(SCAN_ACTION);
            i.PutExtra(SET_CONFIG, bMain);
            _activity.SendBroadcast(i);
        }

        /// <summary>
        /// Java's default toString form is class name, "@", then a hash, so the text before "@" is
        /// the class name. If there is no "@", IndexOf returns -1, Substring throws, and "*" is
        /// returned instead.
        /// </summary>
        private string GetActivityName()
        {
            try
            {
                var description = _activity.ToString();
                description = description.Substring(0, description.IndexOf("@"));
                return description;
            }
            catch (Exception ex)
            {
                Logger.LogCritical(ex, "Briveria App Association in datawedge failed. Cannot retrieve ActivityId. * is used instead.");
                return "*";
            }
        }

        /// <summary>
        /// With no arguments this only creates the enabled profile if it is missing. A plugin
        /// bundle is attached only when both key and bundle are given.
        /// </summary>
        private void CreateDataWedgeProfile(string profileConfigMode = "CREATE_IF_NOT_EXIST", string key = null, Bundle bundle = null)
        {
            Bundle profileConfig = new Bundle();
            profileConfig.PutString("PROFILE_NAME", PROFILE_NAME);
            profileConfig.PutString("PROFILE_ENABLED", "true");
            profileConfig.PutString("CONFIG_MODE", profileConfigMode);
            if (!string.IsNullOrEmpty(key) &&  bundle != null)
            {
                profileConfig.PutBundle(key, bundle);
            }
            Intent intetnProfileConfig = new Intent();
            intetnProfileConfig.SetAction(SCAN_ACTION);
            intetnProfileConfig.PutExtra(SET_CONFIG, profileConfig);
            _activity.SendBroadcast(intetnProfileConfig);
        }

        /// <summary>
        /// The action is the trigger command, "START_SCANNING" or "STOP_SCANNING" in this class.
        /// </summary>
        private void ExecuteSoftTriggerAction(string action)
        {
            Intent i = new Intent();
            i.SetAction(SCAN_ACTION);
            i.PutExtra(SOFT_SCAN_TRIGGER, action);
            _activity.SendBroadcast(i);
        }

        /// <summary>
        /// Changes only the BARCODE plugin's input switch and scanner identifier in UPDATE mode;
        /// the rest of the profile is left as it is.
        /// </summary>
        private void SelectScanner(string scannerIdentifier)
        {
            Bundle b = new Bundle();
            b.PutString("PROFILE_NAME", PROFILE_NAME);
            b.PutString("PROFILE_ENABLED", "true");
            b.PutString("CONFIG_MODE", "UPDATE");
            Bundle barcodeConfig = new Bundle();
            barcodeConfig.PutString("PLUGIN_NAME", "BARCODE");
            Bundle barcodeProps = new Bundle();
            barcodeProps.PutString("scanner_input_enabled", "true");
            barcodeProps.PutString("scanner_selection_by_identifier", scannerIdentifier);
            barcodeConfig.PutBundle("PARAM_LIST", barcodeProps);
            b.PutBundle("PLUGIN_CONFIG", barcodeConfig);
            Intent i = new Intent();
            i.SetAction(SCAN_ACTION);
            i.PutExtra(SET_CONFIG, b);
            _activity.SendBroadcast(i);
        }

        #endregion DataWedge profile management

        public override bool HasCameraCapability()
        {
            return false;
        }

        /// <summary>
        /// Fixed at 0; this scanner type exposes no antenna power.
        /// </summary>
        public override int AntennaPower => 0;

        /// <summary>
        /// Used both when the profile is first created and in every Connect.
        /// </summary>
        protected abstract string ScannerIdentifier { get; }
    }
}
