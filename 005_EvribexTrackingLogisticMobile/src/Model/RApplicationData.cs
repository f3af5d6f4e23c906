using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// A named value the app keeps; KeepOnUnregister values survive an unregistration.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RApplicationData : RealmObject
    {
        [PrimaryKey]
        public string Key { get; set; }

        public string Value { get; set; }

        public bool KeepOnUnregister { get; set; }
    }
}
