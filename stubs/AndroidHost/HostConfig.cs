// Stand-in for the Android device: what the device is and where the app keeps its data.
using System.Collections.Generic;

namespace Evribex.AndroidHost
{
    public class HostConfig
    {
        public string AppData { get; set; } = "androidhost-data";

        public string Manufacturer { get; set; } = string.Empty;

        public string Model { get; set; } = string.Empty;

        /// <summary>
        /// The device's Android id (its secure setting android_id).
        /// </summary>
        public string AndroidId { get; set; } = string.Empty;

        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The Bluetooth printers in range: their address, name, and the network endpoint that plays the printer.
        /// </summary>
        public List<global::Zebra.Sdk.Printer.Discovery.BluetoothDiscoverer.HostPrinter> BluetoothPrinters { get; set; } = new();
    }
}
