using Evribex.Tracking.Logistic.Mobile.Enums;

using System;

namespace Evribex.Tracking.Logistic.Mobile.Scanner.Cognex
{
    /// <summary>
    /// A scanner with a battery and a cradle; the payload "on" means docked.
    /// </summary>
    public interface IDataManManager
    {
        event CraddleEventHandler OnCraddleChange;
        void GetIsOnCraddle();
        int GetBatteryCharge();
        int? GetTemperature();
        ScannerType GetScannerType();
    }

    public delegate void CraddleEventHandler(object sender, CraddleEventArgs args);

    public class CraddleEventArgs : EventArgs
    {
        public string Payload { get; set; }
    }
}
