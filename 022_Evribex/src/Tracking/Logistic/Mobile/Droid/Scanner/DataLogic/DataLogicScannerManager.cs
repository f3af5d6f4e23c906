/*
 * Wraps a Memor10 reader device behind the shared Android scanner manager. The constructor creates
 * and initializes the device, and Connect subscribes to its connection, result and trigger-error
 * events before connecting asynchronously. OnDeviceConnected finishes the handshake: on success it
 * marks the scanner Connected and reapplies the remembered symbology choices, and on failure it
 * disconnects and raises a SharedError event. Scan results are turned into
 * CodeScanCompletedEventArgs and passed on through OnScanEvent. When Enable1DSymbols is false,
 * only matrix and QR types are passed on. The symbologyTypes dictionary is shared state:
 * SetSymbologyEnabled writes to it and UpdateSymbologySettings replays it after each successful
 * connection.
 */
using System;
using System.Collections.Generic;
using Evribex.Cognex.MXDevice;
using Evribex.Cognex.MXDevice.Datalogic;
using Evribex.Tracking.Logistic.Mobile.Droid.Scanner;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Activity = Android.App.Activity;
using Task = System.Threading.Tasks.Task;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner.DataLogic;

public class DataLogicScannerManager : BaseAndroidScannerManager, IDisposable
{
    private readonly DeviceMemor10 memor10Instance;
    /// <summary>
    /// Holds the last enabled flag for each device symbology string so it can be replayed after a
    /// connection; a CodeType with no mapping is never stored.
    /// </summary>
    private readonly Dictionary<string, bool> symbologyTypes = new Dictionary<string, bool>();

    public DataLogicScannerManager(ILogger logger, Activity activity,
        IScannerUserNotification scannerUserNotification) : base(logger, activity, scannerUserNotification)
    {
        memor10Instance = new DeviceMemor10();
        // Initialized before any Connect call, with battery optimization off and the hosting
        // activity attached.
        memor10Instance.InitDevice(new MXDeviceInitSettings
        {
            DeviceType = MXDeviceType.Memor10,
            AutobatteryOptimization = false,
            DeviceActivity = activity
        });
    }

    public override ScannerConnectionStatus ConnectionStatus { get; set; }
    public override int AntennaPower => memor10Instance.AntennaPower;

    public override void Connect()
    {
        // The status stays Connecting until OnDeviceConnected reports the outcome, because the
        // device connects asynchronously.
        ConnectionStatus = ScannerConnectionStatus.Connecting;
        Logger.LogDebug("DataLogicScannerManager:Connect Connecting...");
        if (memor10Instance is not null)
        {
            // These subscriptions are removed in Disconnect, which runs on a failed connection or
            // on an explicit call.
            memor10Instance.OnConnected += OnDeviceConnected;
            memor10Instance.OnResults += OnDeviceScanResults;
            memor10Instance.OnTriggerError += OnError;
            memor10Instance.Connect();
        }
    }

    public override void Disconnect()
    {
        // When the status is already Disconnected, for example on a second call, the unsubscribe
        // and the device call are skipped; the status ends as Disconnected either way.
        if (ConnectionStatus != ScannerConnectionStatus.Disconnected && memor10Instance is not null)
        {
            memor10Instance.OnConnected -= OnDeviceConnected;
            memor10Instance.OnResults -= OnDeviceScanResults;
            memor10Instance.OnTriggerError -= OnError;
            Logger.LogDebug(GetType().Name + ":Disconnect Removed device handlers");
            memor10Instance.Disconnect();
        }

        ConnectionStatus = ScannerConnectionStatus.Disconnected;
    }

    public override View GetCodeScanConfigView()
    {
        return null;
    }

    public override Enums.ScannerType GetScannerType()
    {
        return Enums.ScannerType.Datalogic;
    }

    public override bool HasCameraCapability()
    {
        return false;
    }

    public override bool HasScanContinuoslyCapability()
    {
        return false;
    }

    public override void Release()
    {
        if (memor10Instance is not null)
        {
            // Releases the device but leaves ConnectionStatus and the stored symbology flags as
            // they are.
            memor10Instance.Release();
        }
    }

    /// <summary>
    /// Acts device-wide and is not recorded in symbologyTypes, so after a reconnect only the
    /// individually stored symbologies are active again.
    /// </summary>
    public override void SetAllSymbologiesEnabled(bool enabled)
    {
        if (enabled)
        {
            memor10Instance.EnableAllSymbologies();
        }
        else
        {
            memor10Instance.DisableAllSymbologies();
        }
    }

    public override void SetSymbologyEnabled(CodeType symbology, bool enabled)
    {
        // A CodeType with no mapping yields an empty string, and the request is then ignored: it
        // is neither stored nor sent to the device.
        var symbologyType = ToSymbologyType(symbology);
        if (!string.IsNullOrEmpty(symbologyType))
        {
            if (!symbologyTypes.ContainsKey(symbologyType))
            {
                symbologyTypes.Add(symbologyType, enabled);
            }
            else
            {
                symbologyTypes[symbologyType] = enabled;
            }

            Logger.LogDebug(GetType().Name + $":SetSymbologyEnabled Set symbol {symbology} to '{enabled}'");
            // The flag is sent now and also kept, so it is replayed on the next successful
            // connection.
            memor10Instance.SetSymbologyTypeEnabled(symbologyType, enabled);
        }
    }

    /// <summary>
    /// Maps to device symbology strings. The default case sits mid-switch but still only catches
    /// values not listed, e.g. CodeType.ITF gives SymbologyType.I2O25.
    /// </summary>
    private string ToSymbologyType(CodeType direction)
    {
        switch (direction)
        {
            case CodeType.Code128:
                return SymbologyType.C128;
            default:
                return string.Empty;
            case CodeType.DataMatrix:
                return SymbologyType.DATAMATRIX;
            case CodeType.DotCode:
                return SymbologyType.DOTCODE;
            case CodeType.EAN:
                return SymbologyType.EAN_UCC;
            case CodeType.ITF:
                return SymbologyType.I2O25;
            case CodeType.QRCode:
                return SymbologyType.QR;
            case CodeType.UPC:
                return SymbologyType.UPC_EAN;
        }
    }

    internal void OnDeviceConnected(IReaderDevice m, bool result, string errorMessage)
    {
        if (!result)
        {
            // Disconnect runs first, which unhooks the handlers and sets the status to
            // Disconnected; the SharedError event then carries the device message under the key
            // "Error".
            Disconnect();
            OnEvent?.Invoke(new ScannerEvent(ScannerEventType.SharedError, new Dictionary<string, string>
            {
                ["Error"] = errorMessage
            }));
        }
        else
        {
            ConnectionStatus = ScannerConnectionStatus.Connected;
            memor10Instance.SetAutomaticBeep(false);
            UpdateSymbologySettings();
            Logger.LogInformation(GetType().Name + ":OnDeviceConnected Connection to the device completed");
        }
    }

    internal void OnDeviceScanResults(
        IReaderDevice m,
        List<MXDeviceReadResult> results,
        bool finished)
    {
        // Each result batch resets the sleep timeout, even one with no usable codes.
        ResetDeviceSleepTimeout();
        foreach (var item in results)
        {
            // Entries with a null or empty code are skipped without any notice.
            if (!string.IsNullOrEmpty(item.ScannedCode))
            {
                // The Error text is a fixed label taken from IsGoodRead, not a message from the
                // device.
                var error = item.IsGoodRead ? "GOOD READ" : "BAD READ";
                // TypeData is uppercased, so a symbology reported as "Data Matrix" compares as
                // "DATA MATRIX" below.
                var codeScanCompletedEventArgs = new CodeScanCompletedEventArgs
                {
                    Code = item.ScannedCode,
                    Status = item.IsGoodRead
                        ? CodeScanCompletedStatus.Success
                        : CodeScanCompletedStatus.Failed,
                    TypeData = item.Symbology.ToUpper(),
                    Error = error,
                    IsFinished = finished
                };
                // With Enable1DSymbols set, every non-empty result is passed on; otherwise only
                // the listed 2D names pass, both spaced and unspaced, so a "C128" result is
                // dropped.
                var matrixOrQr = true;
                if (!Enable1DSymbols)
                {
                    var typeData = codeScanCompletedEventArgs.TypeData;
                    if (typeData != "DATAMATRIX" && typeData != "DOTCODE" && typeData != "DATA MATRIX" &&
                        typeData != "DOT CODE" && typeData != "QR")
                    {
                        matrixOrQr = false;
                    }
                }

                if (matrixOrQr)
                {
                    // Bad reads are passed on too, with Status set to Failed.
                    OnScanEvent?.Invoke(this, codeScanCompletedEventArgs);
                }
            }
        }
    }

    internal void OnError(IReaderDevice m, string errorMessage)
    {
        // Trigger errors are only logged; no event is raised and the status is unchanged.
        Logger.LogError(GetType().Name + ":OnTriggerError error: " + errorMessage);
    }

    private void UpdateSymbologySettings()
    {
        // Clearing everything first means only types explicitly stored as true end up active after
        // a connection.
        SetAllSymbologiesEnabled(false);
        foreach (var symbologyType in symbologyTypes)
        {
            memor10Instance.SetSymbologyTypeEnabled(symbologyType.Key, symbologyType.Value);
        }
    }

    public void Dispose()
    {
        if (memor10Instance is not null)
        {
            Logger.LogDebug("Disposing the datalogicscannermanager");
            symbologyTypes.Clear();
            // Calls the device directly, so the handlers stay subscribed and ConnectionStatus is
            // not updated, unlike in Disconnect.
            memor10Instance.Disconnect();
            memor10Instance.Release();
            memor10Instance.Dispose();
        }
    }
}
