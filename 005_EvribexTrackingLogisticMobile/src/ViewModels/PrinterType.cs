namespace Evribex.Tracking.Logistic.Mobile.ViewModels;

/// <summary>
/// Two-value enumeration of printer connections; Bluetooth is 0, the default value.
/// </summary>
public enum PrinterType
{
    Bluetooth,
    Tcp
}
