/*
 * Realm-stored template record whose property changes raise change notifications; Id is the
 * primary key, and TemplateType is indexed for fast filtering in queries.
 */
using PropertyChanged;
using Realms;
using System;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Preserve(AllMembers = true)]
    [AddINotifyPropertyChangedInterface]
    public class RTemplate : RealmObject
    {
        [PrimaryKey][Preserve] public int Id { get; set; }
        [Preserve] public string Name { get; set; }
        [Preserve] public string Description { get; set; }
        [Preserve] public string Category { get; set; }
        [Preserve] public string Value { get; set; }
        [Indexed] [Preserve] public int TemplateType { get; set; }
        [Preserve] public DateTimeOffset RecordDate { get; set; }
        [Preserve] public DateTimeOffset LastUpdateDate { get; set; }
        /// <summary>
        /// Marked Ignored, so Realm never persists it; the flag lives only on the in-memory object
        /// and is lost on reload.
        /// </summary>
        [Ignored] public bool IsDeleted { get; set; }
    }
}
