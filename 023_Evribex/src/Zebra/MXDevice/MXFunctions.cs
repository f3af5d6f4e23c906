using System.Collections.Generic;
#if __ANDROID__ && !__IOS__ && !__WINDOWS__
namespace Evribex.Zebra.MXDevice
{
    internal delegate void ResultsHandler(IReaderDevice m, List<MXDeviceReadResult> results, bool finished);
    internal delegate void SaveSettingsHandler(IReaderDevice m, bool result, string errorMessage);
}
#endif
