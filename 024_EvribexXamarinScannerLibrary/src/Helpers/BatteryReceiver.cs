/*
 * Turns Android battery-changed broadcasts into a whole percentage plus a charging flag and raises
 * OnBatteryStatusChanged. The constructor registers the receiver and keeps the intent that
 * registration returns. OnReceive falls back to that intent when it is handed none, and Release
 * clears it.
 */
using Android.App;
using Android.Content;
using Evribex.XamarinScannerLibrary.Urovo;
using System;

namespace Evribex.XamarinScannerLibrary.Helpers
{
    internal class BatteryReceiver : BroadcastReceiver
    {
        public delegate void BatteryStatusHandler(int level, bool charging);

        public event BatteryStatusHandler OnBatteryStatusChanged;

        private Intent _batteryStatus { get; set; }

        public BatteryReceiver()
        {
            _batteryStatus = Application.Context.RegisterReceiver(this, new IntentFilter(Intent.ActionBatteryChanged));
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Intent status = intent ?? _batteryStatus;
            if (status == null)
                return;

            int level = status.GetIntExtra("level", -1);
            int scale = status.GetIntExtra("scale", -1);

            // Example: level 45 with scale 50 gives 90, which Convert.ToInt32 rounds to an int and
            // passes on.
            float batteryPct = level / (float)scale * 100;
            bool charging = UrovoDT50Device.Charging;
            OnBatteryStatusChanged?.Invoke(Convert.ToInt32(batteryPct), charging);
        }

        public void Release()
        {
            this._batteryStatus = null;
        }
    }
}
