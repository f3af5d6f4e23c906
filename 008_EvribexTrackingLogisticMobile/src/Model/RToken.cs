/*
 * Realm-stored record holding a refresh token, keyed by Id, that raises change notifications when
 * its properties change.
 */
using PropertyChanged;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Preserve(AllMembers = true)]
    [AddINotifyPropertyChangedInterface]
    public class RToken : RealmObject
    {
        [PrimaryKey][Preserve] public int Id { get; set; }
        [Preserve] public string RefreshToken { get; set; }
    }
}
