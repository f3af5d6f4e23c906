// Stand-in for Honeywell's AIDC cross-platform SDK (a scanner device): the readers of the device, which the host
// makes read a code through Simulate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace Honeywell.AIDC.CrossPlatform
{
    public class BarcodeReaderInfo
    {
        public string ScannerName { get; set; }
    }

    public class BarcodeDataArgs : EventArgs
    {
        public string Data { get; set; }
        public string SymbologyName { get; set; }
    }

    public class BarcodeReader : IDisposable
    {
        private static readonly List<BarcodeReader> opened = new List<BarcodeReader>();

        /// <summary>The readers the device has; the host sets them.</summary>
        public static List<string> ConnectedReaders { get; } = new List<string> { "dcs.scanner.imager" };

        public string Name { get; }
        public bool IsReaderOpened { get; private set; }
        public bool Triggered { get; private set; }
        public Dictionary<string, object> Settings { get; } = new Dictionary<string, object>();
        public Keys SettingKeys { get; } = new Keys();
        public Values SettingValues { get; } = new Values();

        public event EventHandler<BarcodeDataArgs> BarcodeDataReady;

        public BarcodeReader(string name, Context context) => Name = name;

        /// <summary>
        /// The real SDK asks the device's scan service which readers are attached. This stub just
        /// wraps each name in the static ConnectedReaders list, which starts with one entry and is
        /// set by the host, in an already finished task.
        /// </summary>
        public static Task<IList<BarcodeReaderInfo>> GetConnectedBarcodeReaders(Context context) =>
            Task.FromResult<IList<BarcodeReaderInfo>>(ConnectedReaders.Select(n => new BarcodeReaderInfo { ScannerName = n }).ToList());

        public Task<Result> OpenAsync()
        {
            lock (opened)
            {
                if (opened.Any(r => r.Name == Name)) return Task.FromResult(new Result(Result.Codes.READER_ALREADY_OPENED, "already opened"));
                opened.Add(this);
            }
            IsReaderOpened = true;
            return Task.FromResult(new Result(Result.Codes.SUCCESS, null));
        }

        public Task<Result> CloseAsync()
        {
            lock (opened) opened.Remove(this);
            IsReaderOpened = false;
            return Task.FromResult(new Result(Result.Codes.SUCCESS, null));
        }

        /// <summary>
        /// The real reader applies these settings to the scanner. This stub only copies each pair
        /// into Settings, overwriting equal keys. It does not check the key, the value or whether
        /// the reader is open, and it always reports SUCCESS.
        /// </summary>
        public Task<Result> SetAsync(IDictionary<string, object> settings)
        {
            foreach (var setting in settings) Settings[setting.Key] = setting.Value;
            return Task.FromResult(new Result(Result.Codes.SUCCESS, null));
        }

        /// <summary>
        /// The real reader starts scanning when the trigger is turned on. This stub only records
        /// the flag: no scan starts, and a read happens only when Simulate is called, whether or
        /// not Triggered is set.
        /// </summary>
        public Task<Result> SoftwareTriggerAsync(bool on)
        {
            Triggered = on;
            return Task.FromResult(new Result(Result.Codes.SUCCESS, null));
        }

        /// <summary>
        /// The named reader reads a code: an opened reader hands it on.
        /// </summary>
        public static void Simulate(string readerName, string data, string symbologyName)
        {
            BarcodeReader reader;
            lock (opened) reader = opened.FirstOrDefault(r => r.Name == readerName);
            // Data goes only to the first opened reader with that name, synchronously on the
            // caller's thread. If no open reader has that name, the read is dropped without
            // notice.
            reader?.BarcodeDataReady?.Invoke(reader, new BarcodeDataArgs { Data = data, SymbologyName = symbologyName });
        }

        public void Dispose()
        {
            lock (opened) opened.Remove(this);
            IsReaderOpened = false;
        }

        public class Result
        {
            public enum Codes { SUCCESS, READER_ALREADY_OPENED, READER_NOT_OPENED, FAILED }

            public Result(Codes code, string message)
            {
                Code = code;
                Message = message;
            }

            public Codes Code { get; }
            public string Message { get; }
        }

        public class Keys
        {
            public string AztecEnabled => "AztecEnabled";
            public string CenterDecodeEnabled => "CenterDecodeEnabled";
            public string ChinaPostEnabled => "ChinaPostEnabled";
            public string CodabarConcatEnabled => "CodabarConcatEnabled";
            public string CodabarEnabled => "CodabarEnabled";
            public string CodablockFEnabled => "CodablockFEnabled";
            public string Code11CheckDigitMode => "Code11CheckDigitMode";
            public string Code11Enabled => "Code11Enabled";
            public string Code128Enabled => "Code128Enabled";
            public string Code128MaximumLength => "Code128MaximumLength";
            public string Code128MinimumLength => "Code128MinimumLength";
            public string Code39CheckDigitMode => "Code39CheckDigitMode";
            public string Code39Enabled => "Code39Enabled";
            public string Code93Enabled => "Code93Enabled";
            public string CombineComposites => "CombineComposites";
            public string CompositeEnabled => "CompositeEnabled";
            public string CompositeWithUpcEnabled => "CompositeWithUpcEnabled";
            public string DatamatrixEnabled => "DatamatrixEnabled";
            public string DecodeWindowBottom => "DecodeWindowBottom";
            public string DecodeWindowLeft => "DecodeWindowLeft";
            public string DecodeWindowRight => "DecodeWindowRight";
            public string DecodeWindowTop => "DecodeWindowTop";
            public string DotCodeEnabled => "DotCodeEnabled";
            public string Ean13CheckDigitTransmitEnabled => "Ean13CheckDigitTransmitEnabled";
            public string Ean13Enabled => "Ean13Enabled";
            public string Ean8CheckDigitTransmitEnabled => "Ean8CheckDigitTransmitEnabled";
            public string Ean8Enabled => "Ean8Enabled";
            public string EanUccEmulationMode => "EanUccEmulationMode";
            public string Gs1128Enabled => "Gs1128Enabled";
            public string HanXinEnabled => "HanXinEnabled";
            public string Iata25Enabled => "Iata25Enabled";
            public string Interleaved25CheckDigitMode => "Interleaved25CheckDigitMode";
            public string Interleaved25Enabled => "Interleaved25Enabled";
            public string Isbt128Enabled => "Isbt128Enabled";
            public string KoreanPostEnabled => "KoreanPostEnabled";
            public string Matrix25Enabled => "Matrix25Enabled";
            public string MaxicodeEnabled => "MaxicodeEnabled";
            public string MicroPdf417Enabled => "MicroPdf417Enabled";
            public string MsiEnabled => "MsiEnabled";
            public string NotificationBadReadEnabled => "NotificationBadReadEnabled";
            public string NotificationGoodReadEnabled => "NotificationGoodReadEnabled";
            public string NotificationVibrateEnabled => "NotificationVibrateEnabled";
            public string Pdf417Enabled => "Pdf417Enabled";
            public string PlanetCheckDigitTransmitEnabled => "PlanetCheckDigitTransmitEnabled";
            public string QrCodeEnabled => "QrCodeEnabled";
            public string RssEnabled => "RssEnabled";
            public string RssExpandedEnabled => "RssExpandedEnabled";
            public string RssLimitedEnabled => "RssLimitedEnabled";
            public string Standard25Enabled => "Standard25Enabled";
            public string TelepenEnabled => "TelepenEnabled";
            public string TelepenOldStyleEnabled => "TelepenOldStyleEnabled";
            public string Tlc39Enabled => "Tlc39Enabled";
            public string TriggerScanMode => "TriggerScanMode";
            public string TriggerScanSameSymbolTimeout => "TriggerScanSameSymbolTimeout";
            public string TriggerScanSameSymbolTimeoutEnabled => "TriggerScanSameSymbolTimeoutEnabled";
            public string TriggerTimeout => "TriggerTimeout";
            public string TriopticEnabled => "TriopticEnabled";
            public string UpcACheckDigitTransmitEnabled => "UpcACheckDigitTransmitEnabled";
            public string UpcAEnable => "UpcAEnable";
            public string UpcANumberSystemTransmitEnabled => "UpcANumberSystemTransmitEnabled";
            public string UpcE1Enabled => "UpcE1Enabled";
            public string UpcECheckDigitTransmitEnabled => "UpcECheckDigitTransmitEnabled";
            public string UpcEEnabled => "UpcEEnabled";
            public string UpcENumberSystemTransmitEnabled => "UpcENumberSystemTransmitEnabled";
            public string VideoReverseEnabled => "VideoReverseEnabled";
        }

        public class Values
        {
            public string Code11CheckDigitMode_DoubleDigitCheck => "doubleDigitCheck";
            public string Code39CheckDigitMode_NoCheck => "noCheck";
            public string EanUccEmulationMode_Gs1CodeExpansionOff => "gs1CodeExpansionOff";
            public string Interleaved25CheckDigitMode_NoCheck => "noCheck";
            public string TriggerScanMode_Continuous => "continuous";
        }
    }
}
