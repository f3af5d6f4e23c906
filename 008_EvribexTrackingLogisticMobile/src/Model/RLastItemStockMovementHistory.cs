/*
 * Snapshot of one stock movement, kept in RLastItemStockMovement.MovementHistory; every new
 * instance gets a freshly generated Id.
 */
using System;
using Realms;
using MongoDB.Bson;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Preserve(AllMembers = true)]
    public class RLastItemStockMovementHistory : EmbeddedObject
    {
        #region Managed Proeprties

        public ObjectId Id { get; set; } = ObjectId.GenerateNewId();

        public bool Out { get; set; }

        [Indexed]
        public DateTimeOffset LastEventDate { get; set; }

        public DateTimeOffset LastUpdateDate { get; set; }
        #endregion

    }
}
