/*
 * An embedded Realm object that holds a legislation, a name and a value. While the object is
 * unmanaged, each property reads and writes a private field; once it is managed, the property
 * reads and writes the value stored in the Realm. A nested helper lets Realm create instances.
 * When the object is copied into a Realm, the helper pushes the private field values through the
 * property setters and reports no primary key.
 */
using MongoDB.Bson;
using PropertyChanged;
using Realms;
using Realms.Weaving;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [PreserveAttribute(true, false)]
    [WovenAttribute(typeof(RLegislationProperty.RealmHelper))]
    public class RLegislationProperty : EmbeddedObject, IProperty
    {
        [DoNotNotify]
        [PreserveAttribute]
        [WovenPropertyAttribute]
        public ObjectId Id { get => IsManaged ? (ObjectId)GetValue("Id") : _Id; set { if (!IsManaged) { _Id = value; RaisePropertyChanged("Id"); } else SetValue("Id", value); } }
        /// <summary>
        /// Each new instance starts with a freshly generated ObjectId.
        /// </summary>
        private ObjectId _Id = ObjectId.GenerateNewId();

        [DoNotNotify]
        [IndexedAttribute]
        [PreserveAttribute]
        [WovenPropertyAttribute]
        public string Legislation { get => IsManaged ? (string)GetValue("Legislation") : _Legislation; set { if (!IsManaged) { _Legislation = value; RaisePropertyChanged("Legislation"); } else SetValue("Legislation", value); } }
        private string _Legislation = string.Empty;

        [DoNotNotify]
        [IndexedAttribute]
        [PreserveAttribute]
        [WovenPropertyAttribute]
        public string Name { get => IsManaged ? (string)GetValue("Name") : _Name; set { if (!IsManaged) { _Name = value; RaisePropertyChanged("Name"); } else SetValue("Name", value); } }
        /// <summary>
        /// A new instance keeps this name until one is set.
        /// </summary>
        private string _Name = "DefaultKey";

        [DoNotNotify]
        [PreserveAttribute]
        [WovenPropertyAttribute]
        public string Value { get => IsManaged ? (string)GetValue("Value") : _Value; set { if (!IsManaged) { _Value = value; RaisePropertyChanged("Value"); } else SetValue("Value", value); } }
        private string _Value;

        [PreserveAttribute]
        public RLegislationProperty()
        {
        }

        private class RealmHelper : IRealmObjectHelper
        {
            public IRealmObjectBase CreateInstance()
            {
                return new RLegislationProperty();
            }

            public ManagedAccessor CreateAccessor()
            {
#pragma warning disable 0436
                return null;
#pragma warning restore 0436
            }

            [PreserveAttribute]
            public void CopyToRealm(IRealmObjectBase instance, bool update, bool skipDefaults)
            {
                var typedInstance = (RLegislationProperty)instance;
                // Id is copied unconditionally, even when skipDefaults is true.
                typedInstance.Id = typedInstance._Id;
                // When skipDefaults is true, only non-null fields are written. _Legislation and
                // _Name start non-null, so they are written unless set to null, while _Value
                // starts null and is skipped unless assigned.
                if (!skipDefaults || typedInstance._Legislation != null)
                {
                    typedInstance.Legislation = typedInstance._Legislation;
                }
                if (!skipDefaults || typedInstance._Name != null)
                {
                    typedInstance.Name = typedInstance._Name;
                }
                if (!skipDefaults || typedInstance._Value != null)
                {
                    typedInstance.Value = typedInstance._Value;
                }
            }

            [PreserveAttribute]
            public bool TryGetPrimaryKeyValue(IRealmObjectBase instance, out RealmValue value)
            {
                // Always returns false with a null value, so this type supplies no primary key.
                value = RealmValue.Null;
                return false;
            }

            [PreserveAttribute]
            public RealmHelper()
            {
            }
        }
    }
}
