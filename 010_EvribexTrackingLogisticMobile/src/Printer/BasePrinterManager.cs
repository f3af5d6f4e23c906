/*
 * Prints ZPL label templates on Zebra SDK, Bluetooth or TCP printers, filling placeholders once
 * per barcode and reporting which codes were sent. PrintLabel checks the printer and keeps the
 * screen on. It sends Zebra printers through an SDK connection after a status check, Bluetooth
 * printers through the subclass's BluetoothPrint, and TCP printers through a raw socket. All three
 * paths share GenerateLabel and the same "^PQ1," copy-count rewrite. ManagePrintResult turns the
 * returned PrinterResult into a message box and a true/false outcome. Subclasses supply Bluetooth
 * discovery, connections and sending for their platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;

namespace Evribex.Tracking.Logistic.Mobile.Printer
{
    /// <summary>
    /// Base for platform printer managers: shared printing logic lives here, while every
    /// Bluetooth-specific operation is abstract.
    /// </summary>
    public abstract class BasePrinterManager : IPrinterService
    {
        protected ILogger Logger { get; private set; }
        /// <summary>
        /// Used only by ManagePrintResult to show error dialogs.
        /// </summary>
        protected IFormsInteractionService FormsInteractionService { get; private set; }
        protected BasePrinterManager(ILogger logger, IFormsInteractionService formsInteractionService)
        {
            Logger = logger;
            FormsInteractionService = formsInteractionService;
        }

        public abstract List<BluetoothPrinter> GetPrintersList(bool lowEnergyProtocol);
        /// <summary>
        /// CreateConnection treats a NotImplementedException from this as "Bluetooth not supported"
        /// and returns no connection.
        /// </summary>
        public abstract Connection GetBluetoothConnection(string macAddress);
        public abstract void FindBluetoothPrinters(DiscoveryHandler discoveryHandler);
        /// <summary>
        /// Always returns a PrinterResult rather than throwing; connection and unexpected errors
        /// become ConnectionError or UnhandledError codes.
        /// </summary>
        public async Task<PrinterResult> PrintLabel(IPrinter printer, string zplData, List<LabelProperty> barcodesToPrint)
        {
            Connection connection = null;
            // Returns before the try, so the screen flag and the closing code in finally are never
            // touched.
            if (printer == null || String.IsNullOrEmpty(printer.Address))
            {
                return new PrinterResult
                {
                    HasError = true,
                    ErrorCode = BluetoothPrintError.NoPrinterSelected,
                    PrintedCodes = new List<string>()
                };
            }
            try
            {
                // Keeps the device awake while labels are sent; finally resets it on every path
                // after this point.
                DeviceDisplay.KeepScreenOn = true;
                // Checked before the concrete type, so a Zebra printer that is also a
                // BluetoothPrinter or TcpPrinter uses the SDK path, not BluetoothPrintLabel or
                // TcpPrintLabel.
                if (printer.IsZebraPrinter)
                {
                    // Run printer code on background thread
                    return await Task.Run(() =>
                    {
                        // Assigned to the outer variable so finally can close it, even if a later
                        // step throws.
                        connection = CreateConnection(printer);
                        if (connection == null)
                        {
                            return new PrinterResult
                            {
                                HasError = true,
                                ErrorCode = BluetoothPrintError.ConnectionError,
                                PrintedCodes = new List<string>()
                            };
                        }

                        // A ConnectionException thrown here reaches the outer catch and becomes
                        // ConnectionError.
                        connection.Open();

                        var printerInstance = ZebraPrinterFactory.GetInstance(connection);
                        var printerStatus = printerInstance.GetCurrentStatus();

                        // A non-null message means the printer is not ready; the text travels in
                        // PrinterStatus to ManagePrintResult's formatted dialog.
                        var statusMessage = GetPrinterStatusErrorMessage(printerStatus);
                        if (statusMessage != null)
                        {
                            Logger.LogWarning("BasePrinterManager:PrintLabel Printer Status: {statusMessages}", statusMessage);
                            return new PrinterResult
                            {
                                HasError = true,
                                ErrorCode = BluetoothPrintError.PrinterNotReady,
                                PrinterStatus = statusMessage,
                                PrintedCodes = new List<string>()
                            };
                        }

                        // .Result blocks this background thread until every label is sent; Print
                        // catches its own exceptions and reports them in its result.
                        return Print(printerInstance, zplData, barcodesToPrint).Result;
                    });
                }
                if (printer is BluetoothPrinter bluet)
                {
                    return await BluetoothPrintLabel(bluet, zplData, barcodesToPrint);
                }
                if (printer is TcpPrinter tcp)
                {
                    return await TcpPrintLabel(tcp, zplData, barcodesToPrint);
                }

                // PrintedCodes is left unset here; ManagePrintResult reads it only for results
                // without an error.
                return new PrinterResult { HasError = true, ErrorCode = BluetoothPrintError.NoPrinterSelected };

            }
            catch (ConnectionException e)
            {
                Logger.LogWarning(e, "BasePrinterManager:PrintLabel Error connecting to the printer");
                return new PrinterResult { HasError = true, ErrorCode = BluetoothPrintError.ConnectionError, PrintedCodes = new List<string>() };
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "BasePrinterManager:PrintLabel Error when printing labels");
                return new PrinterResult { HasError = true, ErrorCode = BluetoothPrintError.UnhandledError, PrintedCodes = new List<string>() };
            }
            finally
            {
                // Run printer code on background thread
                await Task.Run(() =>
                {
                    // A failed close is only logged, so it cannot replace the result already being
                    // returned.
                    try
                    {
                        connection?.Close();
                    }
                    catch (ConnectionException e)
                    {
                        Logger.LogWarning(e, "BasePrinterManager:PrintLabel Disconnecting from printer failed!");
                    }
                });
                // Reset only after the close has finished, so the screen stays on through the
                // disconnect.
                DeviceDisplay.KeepScreenOn = false;
            }
        }

        /// <summary>
        /// Returns the printer's current status, or null when the printer is not a Zebra printer,
        /// has no connection, or any error occurs. A null printer throws inside the try and also
        /// yields null. Every call also waits 2 seconds in finally after closing.
        /// </summary>
        public async Task<PrinterStatus> GetZebraPrinterStatus(IPrinter printer)
        {
            Connection connection = null;
            try
            {
                if (printer.IsZebraPrinter)
                {
                    // Run printer code on background thread
                    return await Task.Run(() =>
                    {
                        connection = CreateConnection(printer);
                        if (connection == null)
                        {
                            return null;
                        }

                        connection.Open();

                        return ZebraPrinterFactory.GetInstance(connection).GetCurrentStatus();
                    });
                }
            }
            catch (ConnectionException e)
            {
                Logger.LogWarning(e, "BasePrinterManager:GetZebraPrinterStatus: Error connecting to the printer");
                return null;
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "BasePrinterManager:GetZebraPrinterStatus: Error when getting zebra printer status");
                return null;
            }
            finally
            {
                // Run printer code on background thread
                await Task.Run(() =>
                {
                    try
                    {
                        connection?.Close();
                    }
                    catch (ConnectionException e)
                    {
                        Logger.LogWarning(e, "BasePrinterManager:GetZebraPrinterStatus Disconnecting from printer failed!");
                    }
                });

                // Runs on every path, including non-Zebra printers, so callers always wait at
                // least 2 seconds.
                await Task.Delay(2000);
            }
            // Reached only when the printer is not a Zebra printer.
            return null;
        }

        /// <summary>
        /// Shows one dialog per error code and returns false. It returns true only for a result
        /// without an error, after logging the printed codes.
        /// </summary>
        public bool ManagePrintResult(PrinterResult printResult)
        {
            if (printResult == null)
            {
                FormsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.PrintLabelErrorBody, Resources.Button_Close, 0);
                return false;
            }
            if (printResult.HasError)
            {
                switch (printResult.ErrorCode)
                {
                    case BluetoothPrintError.ConnectionError:
                        FormsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.PrintLabelConnectionError, Resources.Button_Close, 0);
                        return false;
                    case BluetoothPrintError.NoPrinterSelected:
                        FormsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.PrintLabelNoPrinterSelectedError, Resources.Button_Close, 0);
                        return false;
                    case BluetoothPrintError.PrinterNotReady:
                        // The status text from GetPrinterStatusErrorMessage is inserted into the
                        // resource format string, e.g. "Media out".
                        FormsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, string.Format(Resources.PrintLabelPrinterNotReadyError, printResult.PrinterStatus), Resources.Button_Close, 0);
                        return false;
                    default:
                        // Covers UnhandledError and any other code; a null PrinterStatus
                        // concatenates as empty text.
                        FormsInteractionService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.PrintLabelErrorBody + " " + printResult.PrinterStatus, Resources.Button_Close, 0);
                        return false;
                }
            }
            // For example, printed codes "A" and "B" are logged as "A,B".
            Logger.LogInformation("SSCC Code Printed {codes}", string.Join(",", printResult.PrintedCodes));
            return true;
        }

        /// <summary>
        /// The connection is returned unopened; callers open it. Bluetooth uses the subclass's
        /// connection, TCP uses the SDK TcpConnection with address and port, and any other type
        /// gets null.
        /// </summary>
        private Connection CreateConnection(IPrinter printer)
        {
            if (printer is BluetoothPrinter)
            {
                try
                {
                    // A null address gives no connection, which callers report as ConnectionError.
                    if (printer.Address == null)
                    {
                        return null;
                    }

                    return GetBluetoothConnection(printer.Address);
                }
                catch (NotImplementedException)
                {
                    Logger.LogError("BasePrinterManager:CreateConnection Bluetooth connection not supported on this platform");
                    return null;
                }
            }
            if (printer is TcpPrinter)
            {
                return new TcpConnection(printer.Address, printer.Port);
            }
            return null;
        }

        /// <summary>
        /// Returns null only when the printer is ready, the head is not cold and no partial format
        /// is in progress. Otherwise the first matching flag wins, e.g. not ready with the head
        /// open and paper out gives "Printhead open".
        /// </summary>
        private string GetPrinterStatusErrorMessage(PrinterStatus printerStatus)
        {
            if (printerStatus.isReadyToPrint)
            {
                if (printerStatus.isHeadCold)
                {
                    return "Printhead too cold";
                }
                if (printerStatus.isPartialFormatInProgress)
                {
                    return "Partial format in progress";
                }
                return null;
            }
            if (printerStatus.isHeadTooHot)
            {
                return "Printhead too hot";
            }
            if (printerStatus.isHeadOpen)
            {
                return "Printhead open";
            }
            if (printerStatus.isPaperOut)
            {
                return "Media out";
            }
            if (printerStatus.isReceiveBufferFull)
            {
                return "Receive buffer full";
            }
            if (printerStatus.isRibbonOut)
            {
                return "Ribbon error";
            }
            if (printerStatus.isPaused)
            {
                return "Printer paused";
            }
            // The printer reports not ready but none of the checked flags are set.
            return "Unknown error";
        }

        /// <summary>
        /// Sends labels one by one through the SDK and stops at the first code without a barcode,
        /// returning UnhandledError with the codes sent so far.
        /// </summary>
        private async Task<PrinterResult> Print(ZebraPrinter printer, string zplData, List<LabelProperty> barcodesToPrint)
        {
            var gotError = false;
            var errorCode = BluetoothPrintError.NoError;
            List<string> printedCodes = new List<string>();
            try
            {
                await Task.Run(async () =>
                {
                    foreach (var code in barcodesToPrint)
                    {
                        // GenerateLabel returns nulls only when the barcode is null.
                        var (modifiedLabelData, label) = GenerateLabel(zplData, code);
                        if (modifiedLabelData == null || label == null)
                        {
                            gotError = true;
                            errorCode = BluetoothPrintError.UnhandledError;
                            // Leaves the lambda, skipping the remaining codes; the captured
                            // gotError and errorCode carry the failure out.
                            return;
                        }
                        // Sets the copy count: with Copies 3, every "^PQ1," becomes "^PQ3,".
                        // IndexOf > 0 means a marker at position 0 alone is not rewritten, and
                        // Copies of 1 or less leaves the template's own quantity.
                        if (code.Copies > 1 && modifiedLabelData.IndexOf("^PQ1,") > 0)
                        {
                            modifiedLabelData = modifiedLabelData.Replace("^PQ1,", string.Format("^PQ{0},", code.Copies));
                        }
                        // Pauses 100 ms before each label is sent.
                        await Task.Delay(100);
                        printer.SendCommand(modifiedLabelData);
                        // A code counts as printed once SendCommand returns without throwing.
                        printedCodes.Add(label);
                    }
                });
            }
            catch (Exception e)
            {
                // On an exception, printedCodes still holds the codes sent before it.
                gotError = true;
                errorCode = BluetoothPrintError.UnhandledError;
                Logger.LogError(e, "BasePrinterManager:Print: Error when printing labels");
            }

            return new PrinterResult {
                HasError = gotError,
                ErrorCode = errorCode,
                PrintedCodes = printedCodes
            };
        }

        /// <summary>
        /// Replaces each property key with its value across the whole template, in enumeration
        /// order, and returns the barcode as the label name. For example, the key "{CODE}" mapped
        /// to "123" turns "^FD{CODE}^FS" into "^FD123^FS". Returns (null, null) when the barcode is
        /// null.
        /// </summary>
        private (string,string) GenerateLabel(string labelData, LabelProperty code)
        {
            if (code.Barcode == null)
            {
                return (null,null);
            }
            var selectedTemplate = labelData;
            foreach (var codeProperty in code.BarcodeProperties)
            {
                selectedTemplate = selectedTemplate.Replace(codeProperty.Key, codeProperty.Value);
            }
            return (selectedTemplate, code.Barcode);
        }

        /// <summary>
        /// Unlike Print, skips codes without a barcode and continues. It stops at the first failed
        /// BluetoothPrint and reports that call's ErrorCode.
        /// </summary>
        private async Task<PrinterResult> BluetoothPrintLabel(BluetoothPrinter printer, string zplData, List<LabelProperty> barcodesToPrint)
        {
            var gotError = false;
            var errorCode = BluetoothPrintError.NoError;
            List<string> printedCodes = new List<string>();
            try
            {
                foreach (var code in barcodesToPrint)
                {
                    var (modifiedLabelData, label) = GenerateLabel(zplData, code);
                    if (modifiedLabelData != null && label != null)
                    {
                        // add copies to print
                        if (code.Copies > 1 && modifiedLabelData.IndexOf("^PQ1,") > 0)
                        {
                            modifiedLabelData = modifiedLabelData.Replace("^PQ1,", string.Format("^PQ{0},", code.Copies));
                        }

                        var result = await BluetoothPrint(printer, modifiedLabelData);
                        if (result.IsSuccess)
                        {
                            printedCodes.Add(label);
                        }
                        else
                        {
                            gotError = true;
                            errorCode = result.ErrorCode;
                            break;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                gotError = true;
                errorCode = BluetoothPrintError.UnhandledError;
                Logger.LogError(e, "BasePrinterManager:BluetoothPrintLabel: Error when printing label over bluetooth");
            }

            return new PrinterResult
            {
                HasError = gotError,
                ErrorCode = errorCode,
                PrintedCodes = printedCodes
            };
        }
        /// <summary>
        /// Implemented per platform; its IsSuccess and ErrorCode decide whether BluetoothPrintLabel
        /// goes on or stops.
        /// </summary>
        public abstract Task<BluetoothPrintResult> BluetoothPrint(BluetoothPrinter bluetoothPrinter, string labelData);

        /// <summary>
        /// Writes every label to one raw socket stream, with a 2-second connect timeout. It skips
        /// codes without a barcode, and a socket failure becomes ConnectionError.
        /// </summary>
        private async Task<PrinterResult> TcpPrintLabel(TcpPrinter printer, string selectedTemplate, List<LabelProperty> barcodesToPrint)
        {
            var hasError = false;
            var errorCode = BluetoothPrintError.NoError;
            List<string> printedCodes = new List<string>();

            TcpClient client = null;
            NetworkStream stream = null;
            try
            {
                client = new TcpClient();
                var result = client.BeginConnect(printer.Address, printer.Port, null, null);
                // WaitOne returns false if the connection is not made within 2 seconds; finally
                // still closes the client.
                var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2));
                if (!success)
                {
                    return new PrinterResult { HasError = true, ErrorCode = BluetoothPrintError.ConnectionError, PrintedCodes = printedCodes };
                }
                // Throws SocketException if the connection attempt failed, which is caught below
                // as ConnectionError.
                client.EndConnect(result);
                stream = client.GetStream();

                string labelData = selectedTemplate;
                foreach (var code in barcodesToPrint)
                {
                    var (modifiedLabelData, label) = GenerateLabel(labelData, code);
                    if (modifiedLabelData != null && label != null)
                    {
                        // add copies to print
                        if (code.Copies > 1 && modifiedLabelData.IndexOf("^PQ1,") > 0)
                        {
                            modifiedLabelData = modifiedLabelData.Replace("^PQ1,", string.Format("^PQ{0},", code.Copies));
                        }

                        // Text is converted with Encoding.Default before writing; the bytes sent
                        // depend on that encoding.
                        byte[] bytes = Encoding.Default.GetBytes(modifiedLabelData);
                        await stream.WriteAsync(bytes, 0, bytes.Length);
                        // Counted once written to the stream; the printer gives no confirmation.
                        printedCodes.Add(label);
                    }
                }
                // Closed here on success; finally closes them again for the error paths.
                stream.Close();
                client.Close();
            }
            catch (SocketException e)
            {
                hasError = true;
                errorCode = BluetoothPrintError.ConnectionError;
                Logger.LogWarning(e, "BasePrinterManager:TcpPrintLabel: Error connecting to the printer");
            }
            catch (Exception e)
            {
                hasError = true;
                errorCode = BluetoothPrintError.UnhandledError;
                Logger.LogWarning(e, "BasePrinterManager:TcpPrintLabel: Error when printing labels over TCP");
            }
            finally
            {
                stream?.Close();
                client?.Close();
            }


            return new PrinterResult
            {
                HasError = hasError,
                ErrorCode = errorCode,
                PrintedCodes = printedCodes
            };
        }
    }
}
