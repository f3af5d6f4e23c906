/*
 * Stores a named setting value as a Realm object keyed by Name, marked orphaned once no RDevice
 * lists it.
 */
using System.Linq;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model {
	public class RDeviceSetting:RealmObject, ICanBeOrphaned, IProperty {
		[PrimaryKey]
		public string Name { get; set; } = "DefaultKey";
		public string Value { get; set; }
		[Backlink(nameof(RDevice.DeviceSettings))]
		public IQueryable<RDevice> Device { get; }
		[Ignored]
		public bool Orphaned => !Device.Any();
	}
}
