/*
 * Fetches server-side transmission status for a set of local events and writes it onto those
 * events in the application's Realm. UpdateTransmissionStatusOfSelectedEvents collects the event
 * UIDs and GetRemoteTransmissionStatus sends them to the facade in batches. Each request carries a
 * look-back date and the highest-priority enabled target type. The replies are joined back to the
 * local events by EventUid. The cancellation token is checked between stages.
 */
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Threading;
using System.Threading.Tasks;
using Event = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Event;

namespace Evribex.Tracking.Logistic.Mobile.Services
{
    public class TransmissionStatusUpdater : ITransmissionStatusUpdater
    {
        private readonly IFacadeService facade;
        private readonly IApplicationContext appContext;


        public TransmissionStatusUpdater(IFacadeService facade, IApplicationContext appContext)
        {
            this.facade = facade;
            this.appContext = appContext;
        }


        /// <summary>
        /// Returns the statuses matched to events, or null when the remote call yields null; events
        /// with no matching server message are left untouched.
        /// </summary>
        public async Task<List<RTransmissionStatus>> UpdateTransmissionStatusOfSelectedEvents(IEnumerable<ITransmissionStatusEvent> events, CancellationToken token = default)
        {
            // The events sequence is enumerated here and again by the join below, so it must be
            // re-enumerable.
            var eventUidsToCheckForTransmission = events.Select(se => se.EventUid);

            var statusMessages = await GetRemoteTransmissionStatus(
                appContext.DeviceSettings.TrackedDataRetentionPeriod,
                eventUidsToCheckForTransmission, token);
            // ThrowIfCancellationRequested raises OperationCanceledException, so cancelling at
            // this point stores nothing.
            if (token.IsCancellationRequested) { token.ThrowIfCancellationRequested(); }
            if (statusMessages == null)
                return null;

            // This is an inner join on EventUid, giving one pair per matching message and event,
            // so a UID returned twice produces two updates for the same event. A null IsRecallable
            // becomes false.
            var eventStatus = statusMessages.Join(
                events,
                message => message.EventUid,
                localEvt => localEvt.EventUid,
                (message, localEvt) => new { message, localEvt })
                .Select(a => new
                {
                    evt = a.localEvt,
                    status = new RTransmissionStatus
                    {
                        TransmissionId = a.message.TransmissionId.ToString(),
                        TransmissionTargetId = a.message.TransmissionTargetId.ToString(),
                        EventUid = a.localEvt.EventUid,
                        DocumentUid = a.localEvt.DocumentUid,
                        AcknowledgeCode = a.message.AcknowledgeCode,
                        IsRecallable = a.message.IsRecallable ?? default,
                        RecordDate = a.message.RecordDate,
                        LastUpdateDate = a.message.LastUpdateDate,
                        Status = a.message.Status
                        ,
                        LastUpdateDateOnDevice = DateTimeOffset.UtcNow
                    }
                });
			if (token.IsCancellationRequested) { token.ThrowIfCancellationRequested(); }

			// All event changes for this call are made inside a single WriteEx call on the
			// application context's Realm.
			await appContext.Realm.WriteEx(() =>
            {
                foreach (var e in eventStatus)
                {
					if (token.IsCancellationRequested) { token.ThrowIfCancellationRequested(); }
					// Receiving a server status ends the Transmitting state by resetting it to
					// NotSynchonized; other sync states are kept.
					if (e.evt.Event.SyncState == (byte)SyncState.Transmitting)
                    {
                        e.evt.Event.SyncState = (byte)SyncState.NotSynchonized;
                    }
                    //associate the retrieved status with the correct event.
                    e.evt.Event.LastUpdateDate = e.status.LastUpdateDate;

                    // An existing status object is updated field by field, which leaves its
                    // TransmissionTargetId, RecordDate, EventUid and DocumentUid as they were;
                    // only a missing status is replaced by the new object.
                    if (e.evt.Event.TransmissionStatus != null)
                    {
                        e.evt.Event.TransmissionStatus.TransmissionId = e.status.TransmissionId;
                        e.evt.Event.TransmissionStatus.AcknowledgeCode = e.status.AcknowledgeCode;
                        e.evt.Event.TransmissionStatus.IsRecallable = e.status.IsRecallable;
                        e.evt.Event.TransmissionStatus.LastUpdateDate = e.status.LastUpdateDate;
                        e.evt.Event.TransmissionStatus.Status = e.status.Status;
                        e.evt.Event.TransmissionStatus.LastUpdateDateOnDevice = DateTimeOffset.UtcNow;
                    }
                    else
                    {
                        e.evt.Event.TransmissionStatus = e.status;
                    }
                }
            });

            return eventStatus.Select(s => s.status).ToList();
        }

        /// <summary>
        /// Calls to get transmission status must be limited to shorten the list. These calls have to be split.
        /// </summary>
        private async Task<List<MessageTransmissionStatus>> GetRemoteTransmissionStatus(int trackedDataRetentionPeriod, IEnumerable<string> eventUidsToCheckForTransmission, CancellationToken token = default)
        {
            // Null or empty UIDs return an empty list without any server call.
            if (eventUidsToCheckForTransmission == null || !eventUidsToCheckForTransmission.Any())
                return new List<MessageTransmissionStatus>();

            var result = new List<MessageTransmissionStatus>();
			if (token.IsCancellationRequested) { token.ThrowIfCancellationRequested(); }

			// UIDs are split by Batches(50), and each batch is awaited as its own facade call in
			// turn, with replies appended in batch order.
			foreach (var batch in eventUidsToCheckForTransmission.Batches(50))
            {
				if (token.IsCancellationRequested) { token.ThrowIfCancellationRequested(); }

				result.AddRange(await GetMessagesTransmissionStatusAsync(trackedDataRetentionPeriod, batch));
            }

            return result;
        }

        /// <summary>
        /// Returns a list of Transmission status from central server for events list.
        /// </summary>
        private async Task<List<MessageTransmissionStatus>> GetMessagesTransmissionStatusAsync(int trackedDataRetentionPeriod, List<string> eventUidsToCheckForTransmission)
        {
            // The look-back date is the earlier of now minus the retention period and now minus 10
            // days. A 30-day retention gives now minus 30, while 3 days is pushed back to now
            // minus 10, as is a zero or negative period.
            var minimumRequestDays = DateTimeOffset.UtcNow.AddDays(-10); //we always ask for at least 10 days back.
            var sinceLastUpdateDate = DateTimeOffset.UtcNow.AddDays(trackedDataRetentionPeriod * -1);
            if (sinceLastUpdateDate > minimumRequestDays)
                sinceLastUpdateDate = minimumRequestDays;

            var message = GenerateTransmissionStatusRequest(sinceLastUpdateDate, eventUidsToCheckForTransmission);
            var result = await facade.GetMessagesTransmissionStatusAsync(message);
            return result;
        }

        /// <summary>
        /// HttpsClient transmission status get method helper function
        /// </summary>
        private TransmissionStatusRequest GenerateTransmissionStatusRequest(DateTimeOffset sinceLastUpdateDate, List<string> eventUidsToCheckForTransmission)
        {
            int targetType = DetermineActiveTargetType();

            var message = new TransmissionStatusRequest
            {
                TargetType = targetType,
                SinceLastUpdateDate = sinceLastUpdateDate,
                Events = eventUidsToCheckForTransmission.Where(e => e != null).Select(eventUid => new Event()
                {
                    EventUid = eventUid
                }).ToList()
            };

            return message;
        }

        /// <summary>
        /// Picks the first enabled target in the order iProcess, Evribex_Repository,
        /// Evribex_ReportingInterface, and returns iProcess when none is enabled.
        /// </summary>
        public int DetermineActiveTargetType()
        {
            if (appContext.DeviceSettings.IsTransmissionTargetEnabled(TargetTypes.iProcess))
            {
                return (int)TargetTypes.iProcess;
            }

            if (appContext.DeviceSettings.IsTransmissionTargetEnabled(TargetTypes.Evribex_Repository))
            {
                return (int)TargetTypes.Evribex_Repository;
            }

            if (appContext.DeviceSettings.IsTransmissionTargetEnabled(TargetTypes.Evribex_ReportingInterface))
            {
                return (int)TargetTypes.Evribex_ReportingInterface;
            }
            return (int)TargetTypes.iProcess;
        }
    }
}
