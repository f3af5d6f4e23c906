/*
 * Plain data holder for a Bluetooth LE printer's id, name and MAC address.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
    public class BlueToothLePrinter
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MacAddress { get; set; }
    }
}
