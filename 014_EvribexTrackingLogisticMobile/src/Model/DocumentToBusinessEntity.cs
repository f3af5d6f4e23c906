/*
 * Join table between documents and business entities, with its own auto-increment Id.
 * DocumentToBusinessEntityEx carries every BusinessEntity member plus a DocumentId, so one object
 * holds an entity together with a document id.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("DocumentToBusinessEntities")]
    public class DocumentToBusinessEntity {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [ForeignKey(typeof(Document))]
        public long DocumentId { get; set; }

        [ForeignKey(typeof(BusinessEntity))]
        public int BusinessEntityId { get; set; }
    }

    [Obsolete("Use Realm", true)]
    public class DocumentToBusinessEntityEx : BusinessEntity {

        public long DocumentId { get; set; }
    }
}
