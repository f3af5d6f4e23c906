/*
 * Picks the concrete printer class for each JSON object: the PrinterType property decides first,
 * then a $type marker, and anything else becomes a TcpPrinter.
 */
using Newtonsoft.Json.Linq;

namespace Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer
{
    public class PrinterConverter : JsonCreationConverter<IPrinter>
    {
        protected override IPrinter Create(System.Type objectType, JObject jObject)
        {
            var printerTypeToken = jObject["PrinterType"];
            if (printerTypeToken != null)
            {
                // Any PrinterType other than "BluetoothPrinter", including an unknown value,
                // yields a TcpPrinter.
                return printerTypeToken.ToString() == "BluetoothPrinter" ? new BluetoothPrinter() : (IPrinter) new TcpPrinter();
            }

            // Fallback for content written with type names, matched by substring so the namespace
            // and assembly parts of the name do not matter.
            var typeToken = jObject["$type"];
            if (typeToken != null && typeToken.ToString().Contains("BluetoothPrinter"))
            {
                return new BluetoothPrinter();
            }

            return new TcpPrinter();
        }
    }
}
