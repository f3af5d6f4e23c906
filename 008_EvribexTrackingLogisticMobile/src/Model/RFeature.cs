/*
 * A Realm feature keyed by name that counts as orphaned once no device lists it in its Features.
 */
using Realms;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class RFeature : RealmObject, ICanBeOrphaned
    {
        [PrimaryKey]
        public string FeatureName { get; set; } = "DEFAULTKEY";

        [Backlink(nameof(RDevice.Features))]
        public IQueryable<RDevice> Device { get; }

        [Ignored]
        public bool Orphaned => !Device.Any();
    }
}
