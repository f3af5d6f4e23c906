/*
 * Pairs an event's mobile-side id with its server-side id.
 */
namespace Evribex.Tracking.Logistic.Transmissions {
	public class MobileServerEvent {
		public long MobileEventId { get; set; }
		public long ServerEventId { get; set; }
	}
}
