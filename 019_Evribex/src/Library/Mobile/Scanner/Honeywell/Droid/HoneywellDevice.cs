/*
 * Drives an Android barcode reader from the Honeywell AIDC library through the IScannerDevice
 * interface. InitDevice stores the application context. Connect then finds the reader that matches
 * ScannerType, opens it and subscribes to its data events, and each decoded barcode is forwarded
 * through OnResults. The configuration methods build dictionaries of reader setting keys and push
 * them with SetAsync. They do nothing unless barcodeReader exists and is open, so they belong
 * after a successful Connect. Connect and Disconnect share the isConnecting and isConnected flags,
 * and Release chains Disconnect with disposal of the reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Hardware;
using Android.OS;
using Honeywell.AIDC.CrossPlatform;
using Evribex.Library.Mobile.Scanner.Droid;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Microsoft.Extensions.Logging;

namespace Evribex.Library.Mobile.Scanner.Honeywell.Droid
{
    class HoneywellDevice : IScannerDevice
    {
        /// <summary>
        /// Set only at the end of a fully successful Connect and cleared at the end of Disconnect;
        /// both methods check it to skip repeated work.
        /// </summary>
        bool isConnected = false;
        Context context;
        /// <summary>
        /// Both the getter and the setter throw NotSupportedException, so callers must not touch
        /// this property on this device.
        /// </summary>
        public int DoubleReadTimeout { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        /// <summary>
        /// Replaced with a new instance on each Connect that gets past the reader lookup, and set
        /// to null by Release.
        /// </summary>
        public BarcodeReader barcodeReader { get; set; }
        /// <summary>
        /// Seconds; GetContinuousScanTimeout converts it to milliseconds.
        /// </summary>
        int continuousScanTimeout = 30;
        /// <summary>
        /// Always reads 0 and discards any assigned value.
        /// </summary>
        public int AntennaPower { get => 0; set { } }
        /// <summary>
        /// Selects which reader name Connect looks for; only Honeywell2D and Honeywell1D have a
        /// match, and any other value ends in the not-found error.
        /// </summary>
        public ScannerType ScannerType { get; set; }

        /// <summary>
        /// Guards against overlapping Connect calls; the finally block in Connect clears it on
        /// every path through the try block, including the early returns.
        /// </summary>
        bool isConnecting = false;

        /// <summary>
        /// With the default of 30 seconds this returns 30 * 1000 = 30000.
        /// </summary>
        public int GetContinuousScanTimeout()
        {
            return continuousScanTimeout * 1000;
        }
        public event ConnectionHandler OnConnected;
        public event DisconnectionHandler OnDisconnected;
        public event ResultsHandler OnResults;
        public event ErrorHandler OnError;
        /// <summary>
        /// Connect passes this context to the reader lookup and the BarcodeReader constructor, so
        /// InitDevice has to run before Connect.
        /// </summary>
        public void InitDevice()
        {
            context = global::Android.App.Application.Context;
        }

        /// <summary>
        /// Connect returns without raising OnConnected when a call is already in progress or no
        /// matching scanner is found; after an exception or a failed open it reports the error and
        /// returns without marking the device connected.
        /// </summary>
        public async Task Connect()
        {
            if (isConnecting)
                return;
            isConnecting = true;
            // An already connected device reports success again, with a message, instead of
            // reopening. isConnecting is cleared by hand here because this return lies outside the
            // try/finally.
            if (isConnected)
            {
                OnConnected?.Invoke(this, true, "Device was already connected.");
                isConnecting = false;
                return;
            }

            try
            {
                var scanners = await BarcodeReader.GetConnectedBarcodeReaders(context);
                // A null or empty reader list is reported with false as the third argument, unlike
                // the later failures, which pass true.
                if (scanners == null || scanners.Count < 1)
                {
                    OnError?.Invoke(this, $"HoneywellDevice GetConnectedBarcodeReaders failed, No scanner found!", false);
                    return;
                }
                BarcodeReaderInfo scanner = null;
                // Reader names are compared ignoring case, and FirstOrDefault takes the first
                // match if several readers share a name.
                switch (ScannerType)
                {
                    case ScannerType.Honeywell2D:
                        scanner = scanners.FirstOrDefault(s => s.ScannerName.Equals("dcs.scanner.imager", StringComparison.OrdinalIgnoreCase));
                        break;
                    case ScannerType.Honeywell1D:
                        scanner = scanners.FirstOrDefault(s => s.ScannerName.Equals("dcs.scanner.ring", StringComparison.OrdinalIgnoreCase));
                        break;
                }

                if (scanner is null)
                {
                    OnError?.Invoke(this, $"Can not connect to {ScannerType}!", true);
                    return;
                }

                barcodeReader = new BarcodeReader(scanner.ScannerName, context);

                // The handler is attached whether the reader is opened here or was already open,
                // and before the result is checked, so it is attached even when opening fails.
                barcodeReader.BarcodeDataReady += MBarcodeReader_BarcodeDataReady;
                if (!barcodeReader.IsReaderOpened)
                {
                    var openResult = await barcodeReader.OpenAsync();

                    // READER_ALREADY_OPENED counts as success, so a reader that was opened
                    // elsewhere still leads to a connected state.
                    if (openResult.Code != BarcodeReader.Result.Codes.SUCCESS && openResult.Code != BarcodeReader.Result.Codes.READER_ALREADY_OPENED)
                    {
                        OnError?.Invoke(this, $"HoneywellDevice OpenAsync failed, Code: {openResult.Code} Message: {openResult.Message}", true);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, $"HoneywellDevice.Connect failed, Message: {ex.Message}", true);
                return;
            }
            finally
            {
                isConnecting = false;
            }

            // Reached only when the try block completed, with the reader found and opened or
            // already open.
            isConnected = true;
            OnConnected?.Invoke(this, true, null);
        }

        /// <summary>
        /// Each data event yields a list with exactly one result, always marked as a good read,
        /// carrying the reader's data string and symbology name.
        /// </summary>
        private void MBarcodeReader_BarcodeDataReady(object sender, BarcodeDataArgs e)
        {
            OnResults?.Invoke(this, new List<ReadResult> { new ReadResult { ScannedCode = e.Data, IsGoodRead = true, Symbology = e.SymbologyName } }, true);
        }

        public async Task Disconnect()
        {
            if (!isConnected)
                return;

            // Close is attempted only when the reader is open. A failing close is reported with
            // false, but it does not stop OnDisconnected or the flag reset below.
            if (barcodeReader != null && barcodeReader.IsReaderOpened)
            {
                try
                {
                    var res = await barcodeReader.CloseAsync();
                    if (res.Code != BarcodeReader.Result.Codes.SUCCESS)
                    {
                        OnError?.Invoke(this, $"HoneywellDevice.Disconnect failed, Code: {res.Code} Message: {res.Message}", false);
                    }
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(this, $"HoneywellDevice.Disconnect failed, Message: {ex.Message}", false);
                }
            }

            OnDisconnected?.Invoke(this, null);
            // The flag is cleared only after the awaited close; Release waits for it before it
            // disposes the reader.
            isConnected = false;
        }

        /// <summary>
        /// Uses the handset battery state from Xamarin.Essentials: only Charging returns true, so a
        /// device on power that reports Full returns false.
        /// </summary>
        public bool IsScannerOnCharger()
        {
            if (Xamarin.Essentials.Battery.State == Xamarin.Essentials.BatteryState.Charging)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The reader is disposed once Disconnect, which raises OnDisconnected, has closed it.
        /// </summary>
        public async void Release()
        {
            // When the device was never connected, Disconnect returns at once and any existing
            // reader is still disposed. Because Release returns void, callers cannot await it, and
            // disposal may happen after Release has returned to them.
            await Disconnect();
            barcodeReader?.Dispose();
            barcodeReader = null;
        }

        /// <summary>
        /// Sends one SetAsync that turns off every listed symbology and sets fixed check-digit,
        /// decode-window and center-decode values. It does nothing if the reader is missing or
        /// closed, and an exception from SetAsync is not caught here.
        /// </summary>
        public async Task DisableAllSymbologies()
        {
            var properties = new Dictionary<string, object>();
            if (barcodeReader != null && barcodeReader.IsReaderOpened && properties.Count == 0)
            {
                properties.Add(barcodeReader.SettingKeys.AztecEnabled, false);
                properties.Add(barcodeReader.SettingKeys.CenterDecodeEnabled, false);
                properties.Add(barcodeReader.SettingKeys.ChinaPostEnabled, false);
                properties.Add(barcodeReader.SettingKeys.CodabarConcatEnabled, false);
                properties.Add(barcodeReader.SettingKeys.CodabarEnabled, false);
                properties.Add(barcodeReader.SettingKeys.CodablockFEnabled, false);
                properties.Add(barcodeReader.SettingKeys.Code11CheckDigitMode, barcodeReader.SettingValues.Code11CheckDigitMode_DoubleDigitCheck);
                properties.Add(barcodeReader.SettingKeys.Code11Enabled, false);
                properties.Add(barcodeReader.SettingKeys.Code128Enabled, false);
                properties.Add(barcodeReader.SettingKeys.Code39CheckDigitMode, barcodeReader.SettingValues.Code39CheckDigitMode_NoCheck);
                properties.Add(barcodeReader.SettingKeys.Code39Enabled, false);
                properties.Add(barcodeReader.SettingKeys.Code93Enabled, false);
                properties.Add(barcodeReader.SettingKeys.CombineComposites, false);
                properties.Add(barcodeReader.SettingKeys.CompositeEnabled, false);
                properties.Add(barcodeReader.SettingKeys.CompositeWithUpcEnabled, false);
                properties.Add(barcodeReader.SettingKeys.DatamatrixEnabled, false);
                // CenterDecodeEnabled, the decode window and Isbt128Enabled are also set by
                // SetSpecificSymbologyProperties with different values, so whichever of the two
                // methods runs later decides them.
                properties.Add(barcodeReader.SettingKeys.DecodeWindowBottom, 100);
                properties.Add(barcodeReader.SettingKeys.DecodeWindowLeft, 0);
                properties.Add(barcodeReader.SettingKeys.DecodeWindowRight, 100);
                properties.Add(barcodeReader.SettingKeys.DecodeWindowTop, 0);
                properties.Add(barcodeReader.SettingKeys.Ean13CheckDigitTransmitEnabled, true);
                properties.Add(barcodeReader.SettingKeys.Ean13Enabled, false);
                properties.Add(barcodeReader.SettingKeys.Ean8CheckDigitTransmitEnabled, true);
                properties.Add(barcodeReader.SettingKeys.Ean8Enabled, false);
                properties.Add(barcodeReader.SettingKeys.EanUccEmulationMode, barcodeReader.SettingValues.EanUccEmulationMode_Gs1CodeExpansionOff);
                properties.Add(barcodeReader.SettingKeys.Gs1128Enabled, false);
                properties.Add(barcodeReader.SettingKeys.HanXinEnabled, false);
                properties.Add(barcodeReader.SettingKeys.Iata25Enabled, false);
                properties.Add(barcodeReader.SettingKeys.Interleaved25CheckDigitMode, barcodeReader.SettingValues.Interleaved25CheckDigitMode_NoCheck);
                properties.Add(barcodeReader.SettingKeys.Interleaved25Enabled, false);
                properties.Add(barcodeReader.SettingKeys.Isbt128Enabled, false);
                properties.Add(barcodeReader.SettingKeys.KoreanPostEnabled, false);
                properties.Add(barcodeReader.SettingKeys.Matrix25Enabled, false);
                properties.Add(barcodeReader.SettingKeys.MaxicodeEnabled, false);
                properties.Add(barcodeReader.SettingKeys.MicroPdf417Enabled, false);
                properties.Add(barcodeReader.SettingKeys.MsiEnabled, false);
                properties.Add(barcodeReader.SettingKeys.Pdf417Enabled, false);
                properties.Add(barcodeReader.SettingKeys.PlanetCheckDigitTransmitEnabled, false);
                properties.Add(barcodeReader.SettingKeys.QrCodeEnabled, false);
                properties.Add(barcodeReader.SettingKeys.RssEnabled, false);
                properties.Add(barcodeReader.SettingKeys.RssExpandedEnabled, false);
                properties.Add(barcodeReader.SettingKeys.RssLimitedEnabled, false);
                properties.Add(barcodeReader.SettingKeys.Standard25Enabled, false);
                properties.Add(barcodeReader.SettingKeys.TelepenEnabled, false);
                properties.Add(barcodeReader.SettingKeys.TelepenOldStyleEnabled, false);
                properties.Add(barcodeReader.SettingKeys.Tlc39Enabled, false);
                properties.Add(barcodeReader.SettingKeys.TriopticEnabled, false);
                properties.Add(barcodeReader.SettingKeys.UpcAEnable, false);
                properties.Add(barcodeReader.SettingKeys.UpcE1Enabled, false);
                properties.Add(barcodeReader.SettingKeys.UpcEEnabled, false);
                properties.Add(barcodeReader.SettingKeys.VideoReverseEnabled, false);

                BarcodeReader.Result result = await barcodeReader.SetAsync(properties);
                if (result.Code != BarcodeReader.Result.Codes.SUCCESS)
                {
                    OnError?.Invoke(this, "DisableAllSymbologies failed, Code: " + result.Code.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Maps one CodeType to its setting keys and sets each of them to enabled. A CodeType
        /// without a mapping yields no keys, and SetSymbologies then returns without calling the
        /// reader.
        /// </summary>
        public async Task SetSymbologyTypeEnabled(CodeType symbology, bool enabled)
        {
            if (barcodeReader == null || !barcodeReader.IsReaderOpened)
                return;

            var settings = ToSymbologyType(symbology);

            var properties = new Dictionary<string, object>();
            foreach (var setting in settings)
            {
                properties.Add(setting, enabled);
            }

            await SetSymbologies(properties);
        }

        /// <summary>
        /// Each key receives enabled &amp;&amp; the entry's value. With enabled false every listed
        /// symbology is turned off; with enabled true, {QR: true, EAN8: false} turns QrCodeEnabled
        /// on and Ean8Enabled off. Add does not hit duplicates, because each setting key appears
        /// under only one CodeType in ToSymbologyType.
        /// </summary>
        public async Task SetSymbologiesTypeEnabled(Dictionary<CodeType, bool> symbologies, bool enabled)
        {
            if (barcodeReader == null || !barcodeReader.IsReaderOpened)
                return;

            var properties = new Dictionary<string, object>();
            foreach (var symbology in symbologies)
            {
                var settings = ToSymbologyType(symbology.Key);
                foreach (var setting in settings)
                {
                    properties.Add(setting, enabled && symbology.Value);
                }
            }

            await SetSymbologies(properties);
        }

        /// <summary>
        /// Shared by both symbology setters: SetAsync errors, whether returned as a code or thrown,
        /// are reported through OnError with false instead of propagating.
        /// </summary>
        private async Task SetSymbologies(Dictionary<string, object> symbologySettings)
        {
            if (barcodeReader == null || !barcodeReader.IsReaderOpened || symbologySettings.Count < 1)
                return;

            try
            {
                BarcodeReader.Result result = await barcodeReader.SetAsync(symbologySettings);
                if (result.Code != BarcodeReader.Result.Codes.SUCCESS)
                {
                    OnError?.Invoke(this, "SetSymbologyTypeEnabled failed, Code: " + result.Code.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, "SetSymbologyTypeEnabled failed, Message: " + ex.Message, false);
            }
        }
        /// <summary>
        /// Each SettingKeys lookup sits in its own empty catch, so a key that throws is left out
        /// while the other keys for that CodeType are still returned.
        /// </summary>
        private List<string> ToSymbologyType(CodeType symbology)
        {
            List<string> symbologies = new List<string>();
            switch (symbology)
            {
                case CodeType.DotCode:
                    try { symbologies.Add(barcodeReader.SettingKeys.DotCodeEnabled); } catch { };
                    break;
                case CodeType.DataMatrix:
                    try { symbologies.Add(barcodeReader.SettingKeys.DatamatrixEnabled); } catch { };
                    break;
                // UPCA switches UPC-A and UPC-E together.
                case CodeType.UPCA:
                    try { symbologies.Add(barcodeReader.SettingKeys.UpcAEnable); } catch { };
                    try { symbologies.Add(barcodeReader.SettingKeys.UpcEEnabled); } catch { };
                    break;
                // Code128 also covers GS1-128.
                case CodeType.Code128:
                    try { symbologies.Add(barcodeReader.SettingKeys.Code128Enabled); } catch { };
                    try { symbologies.Add(barcodeReader.SettingKeys.Gs1128Enabled); } catch { };
                    break;
                case CodeType.QR:
                    try { symbologies.Add(barcodeReader.SettingKeys.QrCodeEnabled); } catch { };
                    break;
                case CodeType.Code25:
                    try { symbologies.Add(barcodeReader.SettingKeys.Interleaved25Enabled); } catch { };
                    break;
                case CodeType.EAN8:
                    try { symbologies.Add(barcodeReader.SettingKeys.Ean8Enabled); } catch { };
                    break;

            }

            return symbologies;
        }

        /// <summary>
        /// Applies fixed reading settings in one call: Code 128 lengths 0 to 64, UPC digit transmit
        /// flags, notifications off, continuous trigger mode with a same-symbol timeout of 500,
        /// center decoding with a window of 50 on each side, and the trigger timeout. Unlike
        /// SetSymbologies, this method does not catch a thrown exception.
        /// </summary>
        public async Task SetSpecificSymbologyProperties()
        {
            if (barcodeReader == null || !barcodeReader.IsReaderOpened)
                return;

            var properties = new Dictionary<string, object>();
            properties.Add(barcodeReader.SettingKeys.Code128MaximumLength, 64);
            properties.Add(barcodeReader.SettingKeys.Code128MinimumLength, 0);
            properties.Add(barcodeReader.SettingKeys.Isbt128Enabled, true);
            properties.Add(barcodeReader.SettingKeys.UpcANumberSystemTransmitEnabled, true);
            properties.Add(barcodeReader.SettingKeys.UpcACheckDigitTransmitEnabled, true);
            properties.Add(barcodeReader.SettingKeys.UpcECheckDigitTransmitEnabled, true);
            properties.Add(barcodeReader.SettingKeys.UpcENumberSystemTransmitEnabled, false);

            properties.Add(barcodeReader.SettingKeys.NotificationBadReadEnabled, false);
            properties.Add(barcodeReader.SettingKeys.NotificationGoodReadEnabled, false);
            properties.Add(barcodeReader.SettingKeys.NotificationVibrateEnabled, false);

            properties.Add(barcodeReader.SettingKeys.TriggerScanMode, barcodeReader.SettingValues.TriggerScanMode_Continuous);
            properties.Add(barcodeReader.SettingKeys.TriggerScanSameSymbolTimeoutEnabled, true);
            properties.Add(barcodeReader.SettingKeys.TriggerScanSameSymbolTimeout, 500);

            properties.Add(barcodeReader.SettingKeys.CenterDecodeEnabled, true);
            properties.Add(barcodeReader.SettingKeys.DecodeWindowTop, 50);
            properties.Add(barcodeReader.SettingKeys.DecodeWindowBottom, 50);
            properties.Add(barcodeReader.SettingKeys.DecodeWindowLeft, 50);
            properties.Add(barcodeReader.SettingKeys.DecodeWindowRight, 50);

            // The reader takes the timeout in milliseconds, as GetContinuousScanTimeout returns it.
            properties.Add(barcodeReader.SettingKeys.TriggerTimeout, GetContinuousScanTimeout());

            BarcodeReader.Result result = await barcodeReader.SetAsync(properties);
            if (result.Code != BarcodeReader.Result.Codes.SUCCESS)
            {
                OnError?.Invoke(this, "SetSpecificSymbologyProperties failed, Code: " + result.Code.ToString(), false);
            }
        }
    }
}
