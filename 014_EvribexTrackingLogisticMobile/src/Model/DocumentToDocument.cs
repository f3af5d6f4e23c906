/*
 * Join rows linking one document id to another; both columns are indexed, and Document reads these
 * rows in both directions.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("DocumentToDocument")]
    public class DocumentToDocument {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public long DocumentId { get; set; }

        [Indexed]
        public long LinkedDocumentId { get; set; }
    }
}
