using System;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Preserve(AllMembers = true)]
    public class RStockSyncInfo : RealmObject
    {
        /// <summary>
        /// Key defaults to 1, equal to this value, so one record holds the last stock sync time.
        /// </summary>
        public const Int32 UniqueKey = 1;

        #region Managed Proeprties

        //A way to use Realm only synchronization values with a noSQLbject

        [PrimaryKey]
        public int Key { get; set; } = 1;

        public DateTimeOffset? LastStockMovementSyncDate { get; set; }

        #endregion

    }
}
