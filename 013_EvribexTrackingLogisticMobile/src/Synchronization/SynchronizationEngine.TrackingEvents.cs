/*
 * Sends finished, not-yet-synchronized tracking events from the Realm store to the back end, and
 * builds the ordered lists of synchronization steps. PushTrackingEvents selects pending events and
 * maps them into messages. It sends object and aggregation messages merged in event-time order,
 * then generic events, tallying successes and failures per event type in a TrackingDataResult that
 * becomes summary lines on the context. Each accepted event is marked SyncState = 1 inside one
 * write transaction. SyncStep wraps a sync method into a deferred task that can first await a
 * shared Lazy predecessor; the three Get*Sequence methods chain these into step lists that a
 * caller runs in order.
 */
using Microsoft.Extensions.Logging;
using Realms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Contract;
using Evribex.Tracking.Contract.Document;
using Evribex.Tracking.Contract.Event;
using Evribex.Tracking.Logistic;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using Response = Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Response;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
  public partial class SynchronizationEngine
  {
    /// <summary>
    /// Gathers every outcome in resultTracking while pushing, and writes the summary only after the
    /// transaction commits, so summary text is produced even when some messages failed.
    /// </summary>
    public async Task PushTrackingEvents(SynchronizationContext context, Realm realm)
    {
      // All per-type dictionaries start empty; a key is added the first time a message of that
      // type succeeds or fails.
      TrackingDataResult resultTracking = new()
      {
        NumberOfMsg = 0,
        NumberOfMsgInError = 0,
        NumMsgPerType = new(),
        NumItemsPerType = new(),
        NumMsgInErrorPerType = new(),
        NumItemsInErrorPerType = new(),
        ValidationErrorPerType = new()
      };

      // Pending object events are finalized, not in preparation and still at SyncState 0. The four
      // excluded types are fetched by GetAggregationEvents and GetGenericEvents. The query is
      // passed on to PushTrackingEvent, which finds each sent row in it by EventUid.
      var trackingEvents = realm.All<REvent>()
        .Where(e => e.SyncState == 0 && e.EventType != "Unknown" && e.EventType != "Aggregation"
                    && e.EventType != "Disaggregation" && e.EventType != "Generic" && e.Finalized
                    && !e.EventPreparation);

      // One write transaction covers every push below, so the SyncState = 1 and IsSynchronized
      // marks stay pending until the single Commit after the last message. The commit runs even
      // when a later push throws, so the messages the back end already accepted are not sent again.
      using var trans = await realm.BeginWriteExAsync();
      try
      {
        var objectEvents = await EventSyncMapper.MapTrackingEventsIntoMessages(realm, trackingEvents, logger);
        // Cast throws if a mapped message is not a ScanEvent, which would abort the push before
        // anything is sent.
        IEnumerable<ScanEvent> objectEventsForSynchro = objectEvents.Cast<ScanEvent>();

        var aggregationEvents = await EventSyncMapper.MapAggregationEventsIntoMessages(realm, GetAggregationEvents(realm), logger);

        // Messages without an Event are dropped here, so the null checks in the push methods do
        // not fire for them. Ordering merges both kinds: an aggregation at 09:00 goes before an
        // object event at 10:00.
        var allEventsOrderedByDateTime = objectEventsForSynchro.Concat(aggregationEvents)
                                                    .Where(se => se.Event != null)
                                                    .OrderBy(se => se.Event.EventDateTime).ToList();

        foreach (var message in allEventsOrderedByDateTime)
        {
          // Other ScanEvent subtypes match no case and are neither sent nor counted.
          switch (message)
          {
            case AggregationEvent eventTransmission:
              await PushAggregationEvent(eventTransmission, resultTracking);
              break;
            case ObjectEvent objectEvent:
              await PushTrackingEvent(trackingEvents, objectEvent, resultTracking);
              break;
          }
        }

        // Generic events go out after all time-ordered messages and are not interleaved with them
        // by date.
        var genericEvents = EventSyncMapper.MapGenericEventsIntoMessages(realm, GetGenericEvents(realm));
        // Single throws unless exactly one device row exists, which aborts the step after the
        // commit of the marks made so far.
        var device = realm.All<RDevice>().Single();
        foreach (var message in genericEvents)
        {
          await PushGenericEvent(message, resultTracking, device.TrackingLocation.Code);
        }
      }
      finally
      {
        trans.Commit();
      }

      // One line per event type that had at least one accepted message. NumItemsPerType always has
      // the same keys, because both dictionaries gain a key together.
      if (resultTracking.NumberOfMsg > 0)
      {
        foreach (var msgType in resultTracking.NumMsgPerType)
        {
          context.SynchronizationResult.AppendToSummary(string.Format(Resources.Synchronization_SummaryTrackingByEvent, msgType.Key, resultTracking.NumItemsPerType[msgType.Key], msgType.Value));
        }
      }
      // A generic-event failure without a validation exception raises NumberOfMsgInError but adds
      // no per-type entry, so it yields no line in this loop.
      if (resultTracking.NumberOfMsgInError > 0)
      {
        foreach (var msgType in resultTracking.NumMsgInErrorPerType)
        {
          // The error label is written on the same line as the per-type counts appended just after
          // it.
          context.SynchronizationResult.AppendToErrorSummaryInSameLine(Resources.Synchronization_SummaryErrorTrackingByEvent + " ");
          context.SynchronizationResult.AppendToErrorSummary(string.Format(Resources.Synchronization_SummaryTrackingByEvent, msgType.Key, resultTracking.NumItemsInErrorPerType[msgType.Key], msgType.Value));
          AddValidationErrorToSummary(context, resultTracking, msgType);
        }
      }
    }

    /// <summary>
    /// Aggregation and disaggregation events use the same pending rules as the other queries and
    /// are mapped by their own mapper.
    /// </summary>
    private IQueryable<REvent> GetAggregationEvents(Realm realm)
    {
      return realm.All<REvent>().Where(e => e.SyncState == 0 && e.Finalized && !e.EventPreparation
                                 && (e.EventType == "Aggregation" || e.EventType == "Disaggregation"));
    }

    private IQueryable<REvent> GetGenericEvents(Realm realm)
    {
      return realm.All<REvent>().Where(e => e.SyncState == 0 && e.Finalized && !e.EventPreparation
                                 && e.EventType == "Generic");
    }

    /// <summary>
    /// Sends one aggregation message. A rejected response or a validation exception is tallied as
    /// an error with its message codes. Success increments the per-type counts and marks the stored
    /// event as sent; any other exception propagates and stops the remaining pushes.
    /// </summary>
    private async Task PushAggregationEvent(AggregationEvent msg, TrackingDataResult result)
    {
      if (msg.Event == null) throw new ArgumentNullException(nameof(msg.Event));

      // The resource-derived name is the dictionary key for all tallies of this message, so it is
      // what appears in the summary.
      var eventType = ResourceHelper.GetEventFromResources(msg.Event.EventType);

      try
      {
        var response = await facade.SendStoreAggregation((AggregationEvent)msg);

        if (!response.IsSuccess())
        {
          logger.LogError("SynchronizeEngine:SendAggregationEvents Error sending msg to the BackEnd! Status: " + response?.Status + ". EventUID: " + msg.Event.EventUid + ". EventType: " + msg.Event.EventType);
          var messageCodes = new List<int>();
          if (response?.Messages != null)
          {
            // Distinct keeps each code once per message; repeats across messages are kept by
            // AddRange later.
            messageCodes = response.Messages.Select((m) => m.MessageCode).Distinct().ToList();
          }

          AddTransmissionErrorToTrackingResult(result, eventType, msg.Items?.Length ?? 0, messageCodes);
          return;
        }
        result.NumberOfMsg++;
        if (!result.NumMsgPerType.ContainsKey(eventType))
        {
          result.NumMsgPerType[eventType] = 0;
          result.NumItemsPerType[eventType] = 0;
        }
        result.NumMsgPerType[eventType]++;
        // Disaggregation with no items still counts as one item. For example, three accepted
        // disaggregations with 0, 2 and 0 items add 1 + 2 + 1 = 4.
        if (msg.Event.EventType != "Disaggregation") result.NumItemsPerType[eventType] += msg.Items?.Length ?? 0;
        else
        {
          if ((msg.Items?.Length ?? 0) == 0) result.NumItemsPerType[eventType] = result.NumItemsPerType[eventType] + 1;
          else result.NumItemsPerType[eventType] += msg.Items?.Length ?? 0;
        }

        // Single throws unless exactly one row has this EventUid. That exception is not caught
        // here, so it ends the loop in PushTrackingEvents.
        appContext.Realm.All<REvent>().Single(e => e.EventUid == msg.Event.EventUid).SyncState = 1;
      }
      catch (TransmissionValidationException tvEx)
      {
        // The document number is only used in the log line below.
        var docNumber = "";
        if (msg.Documents?.Length > 0)
        {
          if (msg.Documents[0] is Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Document md)
          {
            docNumber = md.DocumentNumber;
          }

        }
        logger.LogError(tvEx, "SynchronizeEngine:PushTAggregationEvent Error sending msg to the BackEnd! EventUID: {EVENTUID}. EventType: {EVENTTYPE}. EventDate: {EVENTDATE}. TransmissionUID: {TRANSMISSIONUID}. DocNumber: {DocumentNumber}. MessageCode: {MessageCode}. ErrorMessage: {TransmissionMessage}",
        msg.Event.EventUid, msg.Event.EventType, msg.Event.EventDateTime, msg.Header?.TransmissionUid, docNumber, tvEx.MessageCode, tvEx.Message);
        // A validation exception counts as one failed message carrying its single code.
        AddTransmissionErrorToTrackingResult(result, eventType, msg.Items?.Length ?? 0, new List<int> { tvEx.MessageCode });
      }
    }

    /// <summary>
    /// Same flow as PushAggregationEvent for object events, except that items are counted as sent
    /// and the linked document is marked as well.
    /// </summary>
    private async Task PushTrackingEvent(IQueryable<REvent> trackingEvents, ObjectEvent msg, TrackingDataResult result)
    {
      if (msg.Event == null) throw new ArgumentNullException(nameof(msg.Event));

      var eventType = ResourceHelper.GetEventFromResources(msg.Event.EventType);
      Response response;
      try
      {
        response = await facade.SendStoreEvent(((ObjectEvent)msg));

        if (!response.IsSuccess())
        {
          // Each code and message pair is appended with no separator, for logging only.
          var errorDescription = string.Empty;
          if (response?.Messages != null)
          {
            foreach (var err in response.Messages)
            {
              errorDescription += string.Format("{0} - {1}", err.MessageCode, err.Message);
            }
          }
          var docNumber = "";
          if (msg.Documents?.Length > 0)
          {
            if (msg.Documents[0] is Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Document md)
            {
              docNumber = md.DocumentNumber;
            }

          }

          logger.LogError("SynchronizeEngine:SendStoreEvents Error sending msg to the BackEnd! Status: " + response?.Status + ". EventUID: " + msg.Event.EventUid + ". EventType: " + msg.Event.EventType + "DocumentNumber: " + docNumber + "Error: " + errorDescription + $"DeviceTime: {DateTimeOffset.UtcNow}");
          var messageCodes = new List<int>();
          if (response?.Messages != null)
          {
            messageCodes = response.Messages.Select((m) => m.MessageCode).Distinct().ToList();
          }

          AddTransmissionErrorToTrackingResult(result, eventType, msg.Items?.Length ?? 0, messageCodes);
          return;
        }

        result.NumberOfMsg++;
        if (!result.NumMsgPerType.ContainsKey(eventType))
        {
          result.NumMsgPerType[eventType] = 0;
          result.NumItemsPerType[eventType] = 0;
        }

        result.NumMsgPerType[eventType]++;
        result.NumItemsPerType[eventType] += msg.Items?.Length ?? 0;

        // The row is found through the pending-events query. Single throws if it matches none or
        // several rows.
        var eventItemDocSelect = trackingEvents.Single(e => e.EventUid == msg.Event.EventUid);

        if (eventItemDocSelect.Document != null)
        {
          // A linked document is flagged synchronized in the same transaction as its event's
          // SyncState.
          eventItemDocSelect.Document.IsSynchronized = true;
        };
        eventItemDocSelect.SyncState = 1;
      }
      catch (TransmissionValidationException tvEx)
      {
        var docNumber = "";
        if (msg.Documents?.Length > 0)
        {
          if (msg.Documents[0] is Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Document md)
          {
            docNumber = md.DocumentNumber;
          }

        }
        logger.LogError(tvEx, "SynchronizeEngine:PushTrackingEvent Error sending msg to the BackEnd! EventUID: {EVENTUID}. EventType: {EVENTTYPE}. TransmissionUID: {TRANSMISSIONUID}. DocNumber: {DOCNUMBER}. MessageCode: {MessageCode}. ErrorMessage: {TransmissionMessage}. DeviceTime: {DeviceTime}.",
        msg.Event.EventUid, msg.Event.EventType, msg.Header?.TransmissionUid, docNumber, tvEx.MessageCode, tvEx.Message, DateTimeOffset.UtcNow);
        AddTransmissionErrorToTrackingResult(result, eventType, msg.Items?.Length ?? 0, new List<int> { tvEx.MessageCode });
      }
    }

    /// <summary>
    /// Creates the three per-type entries together, so the indexers below and the summary lookups
    /// never miss a key. For example, two failures of one type with 3 and 2 items leave message
    /// count 2, item count 5, and both code lists appended.
    /// </summary>
    private void AddTransmissionErrorToTrackingResult(TrackingDataResult trackingDataResult, string eventType, int nbItems, List<int> messageCodes)
    {
      trackingDataResult.NumberOfMsgInError++;
      if (!trackingDataResult.NumMsgInErrorPerType.ContainsKey(eventType))
      {
        trackingDataResult.NumMsgInErrorPerType[eventType] = 0;
        trackingDataResult.NumItemsInErrorPerType[eventType] = 0;
        trackingDataResult.ValidationErrorPerType[eventType] = new List<int>();
      }
      trackingDataResult.NumMsgInErrorPerType[eventType]++;
      trackingDataResult.NumItemsInErrorPerType[eventType] += nbItems;
      trackingDataResult.ValidationErrorPerType[eventType].AddRange(messageCodes);
    }

    /// <summary>
    /// Each occurrence of code 526 or 530 sets the context flag and appends the future-date line
    /// again, so two such codes give two lines. The flag is never reset here.
    /// </summary>
    private void AddValidationErrorToSummary(SynchronizationContext context, TrackingDataResult result, KeyValuePair<string, int> msgType)
    {
      if (result.ValidationErrorPerType != null && result.ValidationErrorPerType.ContainsKey(msgType.Key))
      {
        foreach (var code in result.ValidationErrorPerType[msgType.Key])
        {
          if (code == 526 || code == 530)
          {
            context.HasDocumentEventInFuture = true;
            context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryDateFuture);
          }
        }
      }
    }

    /// <summary>
    /// Generic events carry their key and type directly. tlCode is the single device's tracking
    /// location code, passed to the facade with each request.
    /// </summary>
    private async Task PushGenericEvent(StoreGenericEventRequest msg, TrackingDataResult result, string tlCode)
    {
      try
      {
        var response = await facade.SendStoreGenericEvent(msg, tlCode);

        if (!response.IsSuccess())
        {
          // Unlike the other push methods, a rejected response here only raises the total error
          // count and records no per-type data.
          result.NumberOfMsgInError++;
          logger.LogError("SynchronizeEngine:SendStoreGenericEvent Error sending msg to the BackEnd! Status: " + response?.Status + ". EventUID: " + msg.Key + ". EventType: " + msg.EventType);
          return;
        }

        result.NumberOfMsg++;

        // A null EventType is tallied under EventTypes.Unknown, while the catch below uses the
        // literal "Unknown".
        var msgType = msg.EventType ?? EventTypes.Unknown.ToString();
        if (!result.NumMsgPerType.ContainsKey(msgType))
        {
          result.NumMsgPerType[msgType] = 0;
          result.NumItemsPerType[msgType] = 0;
        }

        result.NumMsgPerType[msgType]++;
        result.NumItemsPerType[msgType] += msg.Items.Count;
        // The request's Key is matched against EventUid to mark the stored event as sent.
        appContext.Realm.All<REvent>().Single(e => e.EventUid == msg.Key).SyncState = 1;
      }
      catch (TransmissionValidationException tvEx)
      {
        logger.LogError(tvEx, "SynchronizeEngine:PushGenericEvent Error sending msg to the BackEnd! EventUID: {EVENTUID}. EventType: {EVENTTYPE}. TransmissionUID: {TRANSMISSIONUID}. MessageCode: {MessageCode}. ErrorMessage: {TransmissionMessage}",
        msg.Key, msg.EventType, msg.TransmissionUid, tvEx.MessageCode, tvEx.Message);
        AddTransmissionErrorToTrackingResult(result, msg.EventType ?? "Unknown", msg.Items.Count, new List<int> { tvEx.MessageCode });
      }
    }

    /// <summary>
    /// Lazy iterator: each yielded Func is a step that has not started; the caller runs them in
    /// order. No step here has a predecessor to await.
    /// </summary>
    public IEnumerable<Func<Task>> GetPushOnlySequence(SynchronizationContext context)
    {
      // The lambda binds PushTrackingEvents to the application's main Realm, which it needs
      // besides the context.
      yield return SyncStep(SynchronizationSteps.PushTrackingEvents, (ctx) => PushTrackingEvents(ctx, appContext.Realm), context);
      yield return SyncStep(SynchronizationSteps.PushDeviceProperties, PushDeviceProperties, context);
      yield return SyncStep(SynchronizationSteps.SendingCreatedDocuments, PushCreatedDocuments, context);
      yield return SyncStep(SynchronizationSteps.PushNotifications, PushNotifications, context);
      yield return SyncStep(SynchronizationSteps.Finalization, FinalizeSynchronization, context);
    }

    /// <summary>
    /// An empty completed Lazy is passed as previous so the first step goes through the
    /// previous-task handling.
    /// </summary>
    public IEnumerable<Func<Task>> GetLiveSequence(SynchronizationContext context)
    {
      var beginningTask = new Lazy<Task>(() => Task.CompletedTask);

      yield return SyncStep(SynchronizationSteps.PushTrackingEvents, (ctx) => this.PushTrackingEvents(ctx, this.appContext.Realm), context, previous: beginningTask);

      yield return SyncStep(SynchronizationSteps.PushDeviceProperties, PushDeviceProperties, context);
      yield return SyncStep(SynchronizationSteps.Finalization, FinalizeSynchronization, context);
    }

    /// <summary>
    /// The resulting order is tracking events, device properties, business entities, code formats,
    /// descriptor types, device configuration, SSCC codes, templates reload, products, tracking
    /// location users, created documents, notifications, finalization.
    /// </summary>
    public IEnumerable<Func<Task>> GetSequence(SynchronizationContext context)
    {
      // The pull steps are inserted right after the device properties push and each waits for it,
      // because that step loads the sync dates the pulls resume from. The SSCC pull also waits for
      // the device configuration, which holds the SSCC settings it compares.
      var sequence = GetPushOnlySequence(context).ToArray();
      // Wrapping the properties step in a Lazy makes it run once. Its single task is both yielded
      // and awaited by the dependent pulls, and a failure is re-thrown to each of them.
      var datesLoaded = new Lazy<Task>(sequence[1]);
      // Lazy too, so the configuration pull runs once whether it is first started by the yield
      // below or by a step awaiting it.
      var configurationPulled = new Lazy<Task>(SyncStep(SynchronizationSteps.PullDeviceConfiguration, PullDeviceConfiguration, context, datesLoaded));
      for (int i = 0; i < sequence.Length; ++i)
      {
        // At index 1 the shared task is yielded instead of sequence[1], which would start a second
        // run.
        yield return i == 1 ? () => datesLoaded.Value : sequence[i];
        if(i == 1)
        {
          yield return SyncStep(SynchronizationSteps.PullBusinessEntities, PullBusinessEntities, context, datesLoaded);
          yield return SyncStep(SynchronizationSteps.PullCodeFormats, PullCodeFormats, context, datesLoaded);
          yield return SyncStep(SynchronizationSteps.PullDescriptorTypes, PullDescriptorTypes, context, datesLoaded);
          yield return () => configurationPulled.Value;
          yield return SyncStep(SynchronizationSteps.PullSsccCodes, PullSsccCodes, context, configurationPulled);
          yield return SyncStep(SynchronizationSteps.ReloadingTemplatesAndSettings, ReloadTemplatesAndSettings, context, configurationPulled);
          yield return SyncStep(SynchronizationSteps.PullProducts, PullProducts, context, datesLoaded);
          yield return SyncStep(SynchronizationSteps.PullTrackingLocationUsers, PullTrackingLocationUsers, context, datesLoaded);
        }
      }
    }

    /// <summary>
    /// Marks the run as successful, checks the device clock and applies the inactivity timeout from
    /// the device settings to the session. A requested token refresh is done once and the request
    /// flag cleared.
    /// </summary>
    private Task FinalizeSynchronization(SynchronizationContext context)
    {
      context.SynchronizationResult.OverallResult = true;

      VerifyMobileTime(context);

      if (context.RefreshAccessToken)
      {
        TokenHolder.GetAccessToken(true);
        context.RefreshAccessToken = false;
      }

      SessionManager.Instance.SessionDuration = TimeSpan.FromSeconds(appContext.DeviceSettings.InactivityTimeoutInSeconds);

      return Task.CompletedTask;
    }

    /// <summary>
    /// Stores the sync start time as the device's last synchronization date, then refreshes the
    /// Realm so CurrentDevice shows the data written by the pulls before the role cache is rebuilt.
    /// It waits for the configuration pull in GetSequence.
    /// </summary>
    private async Task ReloadTemplatesAndSettings(SynchronizationContext context)
    {
      await appContext.Realm.WriteEx(() =>
      {
        appContext.CurrentDevice.LastSynchronizationDate = context.SyncStartTime;
      });
      await appContext.Realm.RefreshAsync();
      if (appContext.CurrentDevice.Roles != null)
      {
        appContext.AuthorizationProvider.RefreshCache(appContext.CurrentDevice.Roles);
      }
    }

    /// <summary>
    /// Builds a deferred step. A failed predecessor stops this step only for
    /// CommunicationException, CriticalStepException or executeIfPreviousFailed = false. A false
    /// precondition skips it without Start or End. On failure the error summary is filled, then the
    /// exception is wrapped when critical or re-thrown.
    /// </summary>
    private Func<Task> SyncStep(SynchronizationSteps step, Func<SynchronizationContext, Task> syncMethod, SynchronizationContext context, Lazy<Task> previous = null, bool executeIfPreviousFailed = true, bool critical = false, Func<Task<bool>> precondition = null)
    {
      return async () =>
        {
          try
          {
            var t = previous?.Value;
            if(t != null)
            {
              // Awaiting a shared task that already faulted re-throws the same exception in every
              // step that depends on it.
              await t;
            }
          }
          catch (CommunicationException)
          {
            throw;
          }
          catch (CriticalStepException)
          {
            throw;
          }
          catch (Exception)
          {
            if (!executeIfPreviousFailed)
              return;
          }

          // The name comes from the delegate, so it matches AddErrorOnSummary cases only when a
          // named method such as PullProducts is passed, not a lambda.
          string methodName = syncMethod.Method.Name;

          if (precondition != null && !await precondition.Invoke())
          {
            // The doubled braces leave a literal {methodName} placeholder, so the name is passed
            // as a structured logging argument.
            logger.LogInformation($"SynchronizeEngine:Skipping {{methodName}} precondition is false", methodName);
            return;
          }

          logger.LogInformation($"SynchronizeEngine:Synchronize {{methodName}} starts", methodName);
          var breitling = Stopwatch.StartNew();
          try
          {
            context.Start(step);
            await syncMethod(context);
            // End is reached only on success; a failing step is started but never ended on the
            // context.
            context.End(step);
            breitling.Stop();
            logger.LogInformation($"SynchronizeEngine:Synchronize {{methodName}} done in {{elapsed}}ms", methodName, breitling.ElapsedMilliseconds);
          }
          catch (CommunicationException)
          {
            // Communication failures skip the error summary and propagate unchanged.
            throw;
          }
          catch (Exception e)
          {
            AddErrorOnSummary(context, methodName);

            if (critical)
            {
              throw new CriticalStepException(e);
            }
            else
            {
              // Don't fill the logs with "Connection reset by peer" etc...
              var s = e.ToString();
              // && binds before ||, so this reads (IOException and (Canceled or Unable to resolve
              // host)) or Socket closed or Connection reset by peer.
              bool isIgnorable = s.Contains("Java.IO.IOException")
                                 && (s.Contains("Canceled") || s.Contains("Unable to resolve host"))
                                 || s.Contains("Socket closed")
                                 || s.Contains("Connection reset by peer");

              if (isIgnorable)
              {
                logger.LogWarning(e, $"SynchronizeEngine:Synchronize {{methodName}} failed after {{elapsed}}ms", methodName, breitling.ElapsedMilliseconds);
              }
              else
              {
                logger.LogError(e, $"SynchronizeEngine:Synchronize {{methodName}} failed after {{elapsed}}ms", methodName, breitling.ElapsedMilliseconds);
              }

              // Non-critical failures are still re-thrown after logging, so whoever runs the
              // sequence sees them.
              throw;
            }
          }
        };
    }

    /// <summary>
    /// Maps a step's method name to its localized error line; any other name, including lambdas,
    /// gets a generic "Error on" line.
    /// </summary>
    private void AddErrorOnSummary(SynchronizationContext context, string methodName)
    {
      switch (methodName)
      {
        case nameof(PullBusinessEntities):
          context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorGettingBusinessEntities);
          break;
        case nameof(PullCodeFormats):
          context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorGettingCodeFormats);
          break;
        case nameof(PullDescriptorTypes):
          context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorGettingDescriptorTypes);
          break;
        case nameof(PullDeviceConfiguration):
          context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorGettingDeviceConfig);
          break;
        case nameof(PullSsccCodes):
          context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorGettingSsccCodes);
          break;
        case nameof(PullProducts):
          context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorGettingProducts);
          break;
        case nameof(PullTrackingLocationUsers):
          context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorGettingTlUsers);
          break;
        case nameof(PushDeviceProperties):
          context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorPushingProperties);
          break;
        case nameof(PushNotifications):
          context.SynchronizationResult.AppendToErrorSummary(Resources.Synchronization_SummaryErrorPushingNotifications);
          break;
        default:
          context.SynchronizationResult.AppendToErrorSummary("Error on " + methodName);
          break;
      }
    }
    /// <summary>
    /// The stock Realm instance is disposed when the method returns, so the date is read from it
    /// before then.
    /// </summary>
    private async Task<DateTimeOffset?> GetLastStockMovementSyncDate()
    {
      using var realm = await this.RealmStock.GetInstanceAsync();
      return GetStockSyncInfo(realm).LastStockMovementSyncDate;
    }
  }
}
