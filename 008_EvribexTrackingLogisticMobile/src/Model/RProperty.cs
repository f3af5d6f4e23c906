/*
 * Name/value pair embedded inside a parent Realm object; every new instance gets a fresh ObjectId,
 * and Name reads "DefaultKey" until it is set.
 */
using MongoDB.Bson;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model {
    [Preserve(AllMembers = true)]
    public class RProperty : EmbeddedObject, IProperty {
        [Preserve]
        public RProperty() {
        }

        #region Unmanaged Proeprties

        public ObjectId Id { get; set; } = ObjectId.GenerateNewId();

        [Indexed]
        public string Name { get; set; } = "DefaultKey";

        public string Value { get; set; }

        #endregion


    }
}
