/*
 * Carries the outcome of a print job: PrinterResult holds the error flag, error code, status text
 * and printed codes, and PrintedLabels pairs it with a sequence of ISscc items.
 */
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class PrinterResult
    {
        public bool HasError;
        public Printer.BluetoothPrintError ErrorCode;
        public string PrinterStatus;
        public List<string> PrintedCodes;
    }

    public class PrintedLabels
    {
        public PrinterResult PrinterResult;
        public IEnumerable<ISscc> Ssccs;

        /// <summary>
        /// Stores both references exactly as passed, with no copy of the codes sequence.
        /// </summary>
        public PrintedLabels(PrinterResult printerResult, IEnumerable<ISscc> codes)
        {
            PrinterResult = printerResult;
            Ssccs = codes;
        }
    }
}
