/*
 * Stores the latest stock movement of one item in Realm, keyed by MiniSgtin, with its direction
 * held in one persisted Out flag that In and Delta read and write without being stored themselves.
 */
using System;
using System.Collections.Generic;
using Realms;
using MongoDB.Bson;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Preserve(AllMembers = true)]
    public class RLastItemStockMovement : RealmObject
    {
        #region Managed Proeprties

        [PrimaryKey]
        public string MiniSgtin { get; set; } = "DEFAULT";

        [Indexed]
        public string Code { get; set; }

        public bool Out { get; set; }

        
        public DateTimeOffset LastUpdateDate { get; set; }

        public DateTimeOffset LastEventDate { get; set; }

        public IList<RLastItemStockMovementHistory> MovementHistory { get; }

        #endregion

        #region Computed

        [Ignored]
        public Boolean In
        {
            get => !Out;
            set => Out = !value;
        }

        [Ignored]
        public sbyte Delta
        {
            get => (sbyte)(Out ? -1 : 1);
            // Delta reads -1 when Out and +1 otherwise; writing any negative value sets Out, while
            // zero or a positive value sets In, so Delta = 0 reads back as +1.
            set => Out = value < 0;
        }

        #endregion
    }
}
