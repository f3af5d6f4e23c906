/*
 * Join rows linking a parent business entity id to a linked one; both columns are indexed, so
 * either side can be looked up.
 */
using System;
using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("BusinessEntityToBusinessEntity")]
    public class BusinessEntityToBusinessEntity {
        [Indexed]
        public int BusinessEntityId { get; set; }

        [Indexed]
        public int LinkedBusinessEntityId { get; set; }
    }
}
