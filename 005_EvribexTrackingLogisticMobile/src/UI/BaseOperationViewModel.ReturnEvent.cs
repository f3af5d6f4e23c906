/*
 * Builds, for a return-edit re-dispatch only, a finalized Return event that carries the items of
 * the document's latest finalized event, dated one second before it and added to the operation's
 * Realm.
 */
using System;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public abstract partial class BaseOperationViewModel
    {
        /// <summary>
        /// A re-dispatch first returns the dispatched items: a finalized Return event with the shipment's items,
        /// dated just before it. Other operations have no return event.
        /// </summary>
        private REvent GenerateReturnEvent(RDocument document, ScanModes mode)
        {
            if (mode != ScanModes.ReturnEditReDispatch || document == null)
                return null;
            // The shipment is the finalized local event with the latest UTC date; unfinalized
            // events are ignored.
            REvent shipment = document.LocalEvents.ToList().Where(e => e.Finalized).OrderBy(e => e.EventDateTimeUtc).LastOrDefault();
            if (shipment == null)
                return null;
            // Subtracting one second orders the return before the shipment, e.g. a shipment at
            // 10:00:00 gives a return at 09:59:59.
            var returnEvent = new REvent
            {
                EventType = nameof(EventTypes.Return),
                EventUid = AppContext.TrackingLocation.Id.NewTlPrefixedKey(),
                EventDateTimeUtc = shipment.EventDateTimeUtc.AddSeconds(-1),
                Document = document,
                UserId = AppContext.CurrentActiveUser?.Id,
                DeviceId = AppContext.CurrentDevice?.Id,
                Finalized = true,
            };
            foreach (RItem item in shipment.Items)
                returnEvent.Items.Add(item);
            // Realm.Add throws outside a write transaction, so the caller must already have one
            // open on OperationContext.Realm.
            OperationContext.Realm.Add(returnEvent);
            return returnEvent;
        }
    }
}
