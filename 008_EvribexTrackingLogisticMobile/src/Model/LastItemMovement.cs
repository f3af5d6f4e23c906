/*
 * Rolls back stock movements stored per item in a Realm database: each item's last-movement record
 * is reset to its newest earlier history entry, or deleted when there is none. UndoMovement runs
 * this undo for every item of an event inside one write transaction and commits it at the end.
 * UndoItemMovement opens no transaction itself, so a caller must already be writing.
 * HasMovementImpact reports whether an event type changes stock, and only under FIFO stock
 * control.
 */
using System.Linq;
using System.Threading.Tasks;

using Evribex.Tracking.Logistic.Mobile.Enums;

using Realms;

#nullable enable

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public static class LastItemMovement
    {
        public static async Task UndoMovement(this Realm realm, REvent? ev)
        {
            // A null event or an event without items returns before any transaction is opened.
            if (ev == null || ev.Items == null) return;

            using (var transactionEx = await realm.BeginWriteExAsync())
            {
                foreach (var itemMovement in ev.Items)
                {
                    realm.UndoItemMovement(itemMovement.ItemCode);
                }

                transactionEx.Commit();
            }
        }

        public static void UndoItemMovement(this Realm realm, string itemCode)
        {
            var lastItemMovement = realm.Find<RLastItemStockMovement>(itemCode);

            if (lastItemMovement == null || lastItemMovement.MovementHistory == null)
                return;

            // Takes the newest history entry strictly older than the current date. For example,
            // with the current date at 10:00 and history at 08:00 and 09:00, it picks 09:00, and
            // entries at or after 10:00 are ignored.
            var lastMovementFromHistory = lastItemMovement.MovementHistory
                .Where(mh => mh.LastEventDate < lastItemMovement.LastEventDate)
                .OrderByDescending(o => o.LastEventDate)
                .FirstOrDefault();

            if (lastMovementFromHistory != null)
            {
                lastItemMovement.Out = lastMovementFromHistory.Out;
                lastItemMovement.LastEventDate = lastMovementFromHistory.LastEventDate;
                lastItemMovement.LastUpdateDate = lastMovementFromHistory.LastUpdateDate;

                lastItemMovement.MovementHistory.Remove(lastMovementFromHistory);
                // Adding with update set to true writes the changed fields onto the existing
                // record with the same primary key.
                realm.Add(lastItemMovement, true);
            }
            else
            {
                realm.Remove(lastItemMovement);
            }
        }

        public static bool HasMovementImpact(this Realm realm, StockControlMode stockControl, string eventType, out REventTypeDescriptor etd)
        {
            if (stockControl == StockControlMode.FIFO)
            {
                etd = realm.All<REventTypeDescriptor>().FirstOrDefault(etd => etd.Name == eventType);
                // The descriptor found is still returned through the out parameter when its delta
                // is zero.
                if (etd == null || etd.StockQuantitiesDelta == 0) return false;
                return true;
            }

            etd = null;
            return false;
        }
    }
}
