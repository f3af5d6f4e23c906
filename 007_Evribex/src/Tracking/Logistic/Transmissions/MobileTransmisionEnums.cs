/*
 * Holds a device property as a name/value pair, with constants giving property names, and a
 * coordinates contract whose members serialize in a fixed order.
 */
using System.Runtime.Serialization;

namespace Evribex.Tracking.Logistic.Transmissions {
	public class StoreDevicePropertyParameter {

		public string PropertyName { get; set; }

		public string PropertyValue { get; set; }

		/// <summary>
		/// Each constant is the name text itself. DatabaseSize holds "DatabaseSizeMb", so the text
		/// differs from the identifier.
		/// </summary>
		public const string DeviceId = "DeviceId";
		public const string OSVersion = "OSVersion";
		public const string OSVersionDetails = "OSVersionDetails";
		public const string SerialNumber = "SerialNumber";
		public const string DeviceType = "DeviceType";
		public const string DatabaseSize = "DatabaseSizeMb";
		public const string TotalProducts = "TotalProducts";
		public const string BriveriaMobileVersion = "BriveriaMobileVersion";

		public StoreDevicePropertyParameter() {
		}

		public StoreDevicePropertyParameter(string propertyName, string propertyValue) {
			this.PropertyName = propertyName;
			this.PropertyValue = propertyValue;
		}
	}
}

namespace Evribex.Tracking.Logistic.Transmissions.Messages {

	[DataContract()]
	public class Coordinates {
		/// <summary>
		/// Members serialize in the order latitude, longitude, accuracy.
		/// </summary>
		[DataMember(Order = 1)]
		public double Latitude { get; set; }

		[DataMember(Order = 2)]
		public double Longitude { get; set; }

		[DataMember(Order = 3)]
		public double Accuracy { get; set; }
	}
}
