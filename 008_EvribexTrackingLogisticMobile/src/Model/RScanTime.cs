/*
 * Realm embedded record of one scan time linked to an event identifier.
 */
using MongoDB.Bson;
using Realms;
using System;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class RScanTime : EmbeddedObject
    {
        /// <summary>
        /// Each new instance gets its own generated ObjectId.
        /// </summary>
        public ObjectId Id { get; set; } = ObjectId.GenerateNewId();

        public DateTimeOffset ScanTimeUtc { get; set; }

        [Indexed]
        public string EventUid { get; set; }
    }
}
