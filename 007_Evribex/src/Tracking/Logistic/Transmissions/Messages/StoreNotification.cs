/*
 * Message carrying a transmission UID, a device id and per-item-code notification payloads. Only
 * the three outer members are marked as data members, serialized in the given order.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Logistic.Transmissions.Messages {

	[DataContract()]
	public class StoreNotification {

		[DataMember(Order = 1)]
		public string TransmissionUID { get; set; }

		[DataMember(Order = 2)]
		public List<NotificationPayload> ItemCodeNotifications { get; set; }

		[DataMember(Order = 3)]
		public int DeviceId { get; set; }

		public class NotificationPayload {

			public string ItemCode { get; set; }

			public int NotificationType { get; set; }

			public string FlaggedEventType { get; set; }
		}
	}
}
