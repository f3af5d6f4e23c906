/*
 * Pairs a document's mobile-side id with its server-side id.
 */
namespace Evribex.Tracking.Logistic.Transmissions {
	public class MobileServerDocument {
		public long MobileDocumentId { get; set; }
		public long ServerDocumentId { get; set; }
	}
}
