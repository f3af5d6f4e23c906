/*
 * Callback signature delivering a batch of read results and whether reading has finished.
 */
using Evribex.XamarinScannerLibrary.Objects;
using System.Collections.Generic;

namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void ResultsHandler(IScannerDevice device, List<ReadResult> results, bool finished);
}
