using System.Linq;

using MongoDB.Bson;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model {
    [Preserve(AllMembers = true)]
    public class RRole : RealmObject, ICanBeOrphaned {

        #region Unmanaged Proeprties

        [PrimaryKey]
        public int Id { get; set; }
        
        public string Name { get; set; }

        #endregion

        //Backlinks We use for Lists that gives back that depend on diferents OneToMany relations
        [Backlink(nameof(RDevice.Roles))] //Backlink on the part that's non related to the type (here means the belongs to device class)
        public IQueryable<RDevice> Device { get; }

        /// <summary>
        /// Not stored by Realm; true once no device lists this role in its Roles backlink.
        /// </summary>
        [Ignored]
        public bool Orphaned => !Device.Any();
    }
}
