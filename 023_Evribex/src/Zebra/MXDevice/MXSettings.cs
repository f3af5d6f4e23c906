#if __ANDROID__ && !__IOS__ && !__WINDOWS__
namespace Evribex.Zebra.MXDevice
{
    internal delegate void SerialNumberHandler(IReaderDevice m, string serial);
    internal delegate void TriggerErrorHandler(IReaderDevice m, string errorMessage);
}
#endif
