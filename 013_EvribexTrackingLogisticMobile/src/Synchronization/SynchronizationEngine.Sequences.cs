/*
 * Builds the step delegates for three synchronization runs: a full run, a partial run, and a run
 * whose main steps are declared here with explicit dependencies. Each run wraps its steps with
 * SyncExtensions.Lazy and yields a delegate that returns the wrapper's Value, so one wrapped step
 * can be run by the caller and also named by later steps. A combined object built by
 * SyncExtensions.WhenAllIsSaidAndDone over a list of steps becomes the dependency of whatever
 * comes next. The FinalizingSynchronization step is the last one each run yields, and since these
 * are iterators, no step is created until enumeration starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.ApiClient.Interface;
using Evribex.Tracking.Logistic.Mobile.Data.Objects.StockMovement;
using Evribex.Tracking.Logistic.Mobile.Databases;
using Evribex.Tracking.Logistic.Mobile.Databases.DataAccessInterface;
using Evribex.Tracking.Logistic.Mobile.Integration.LiveNotifications.Interfaces;
using Evribex.Tracking.Logistic.Mobile.Integration.Transmission.Interfaces;
using Evribex.Tracking.Logistic.Mobile.Pdf.Interfaces;
using Evribex.Tracking.Logistic.Mobile.Security.Interfaces;
using Evribex.Tracking.Logistic.Mobile.Synchronization.Interfaces;
using Evribex.Tracking.Logistic.Mobile.Synchronization.Objects;
using Evribex.Tracking.Logistic.Shared.Transmission;
using Evribex.Tracking.Logistic.Shared.Transmission.Interface;
using Evribex.Tracking.Logistic.Transmission.Synchronization;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    /// <summary>
    /// This class represents the main engine of synchronization with the backend
    /// </summary>
    public partial class SynchronizationEngine
	{
        /// <summary>
        /// Executes a synchronization run followed by its finalization
        /// </summary>
        private IEnumerable<Func<Task>> Synchronization(SynchronizationContext context)
        {
            // ToList creates every step before the first is yielded, so the list later handed to
            // WhenAllIsSaidAndDone holds the same wrappers whose Value the yielded delegates
            // return.
            var steps = CreateSynchronizationSequence(context).Select(step => SyncExtensions.Lazy(step)).ToList();
            // Each loop iteration has its own step variable, so every delegate closes over its own
            // wrapper and not over the last one.
            foreach (var step in steps)
                yield return () => step.Value;

            // Finalization takes this combined object as its dependency instead of any single
            // step.
            var first = SyncExtensions.WhenAllIsSaidAndDone(steps);
            yield return SyncStep(SynchronizationSteps.FinalizingSynchronization, FinalizeSynchronization, context, first, true, false);
        }

        /// <summary>
        /// Executes a partial synchronization run followed by its finalization
        /// </summary>
        private IEnumerable<Func<Task>> PartialSynchronization(SynchronizationContext context)
        {
            // Same shape as the full run; only the source of the step sequence differs.
            var steps = CreatePartialSynchronizationSequence(context).Select(step => SyncExtensions.Lazy(step)).ToList();
            foreach (var step in steps)
                yield return () => step.Value;

            var first = SyncExtensions.WhenAllIsSaidAndDone(steps);
            yield return SyncStep(SynchronizationSteps.FinalizingSynchronization, FinalizeSynchronization, context, first, true, false);
        }

        /// <summary>
        /// Executes the main sync sequence, the steps following it and the finalization
        /// </summary>
        private IEnumerable<Func<Task>> ConcurrentSynchronization(SynchronizationContext context)
        {
            /// <summary>
            /// Creates a strongly ordered sequence of sync steps
            /// </summary>
            IEnumerable<Func<Task>> CreateSyncSequence()
            {
                // The first step has a null dependency; it is wrapped here because the device
                // configuration step names it as its dependency.
                var sendDeviceDetails = SyncExtensions.Lazy(SyncStep(SynchronizationSteps.SendingDeviceDetails, PushDeviceProperties, context, null, true, true));
                yield return () => sendDeviceDetails.Value;

                var pullDeviceConfiguration = SyncExtensions.Lazy(SyncStep(SynchronizationSteps.RetrievingDeviceConfiguration, PullDeviceConfiguration, context, sendDeviceDetails, true, true));
                yield return () => pullDeviceConfiguration.Value;

                // Steps that no later step depends on are yielded directly, without a local
                // wrapper.
                yield return SyncStep(SynchronizationSteps.RetrievingTrackingLocationDetails, PullTrackingLocationUsers,context, pullDeviceConfiguration, true, false);

                // Wrapped because the aggregation step depends on item types and not on the device
                // configuration.
                var pullItemTypes = SyncExtensions.Lazy(SyncStep(SynchronizationSteps.RetrievingItemTypes, PullDescriptorTypes, context, pullDeviceConfiguration, true, false));
                yield return () => pullItemTypes.Value;

                yield return SyncStep(SynchronizationSteps.RetrievingAggregations, PullAggregations, context, pullItemTypes, true, false);

                // Only this step passes a further argument, PullStockMovementsCheck, after the two
                // flags.
                yield return SyncStep(SynchronizationSteps.RetrievingLatestStockMovements, PullStockMovements, context, pullDeviceConfiguration,true,false, PullStockMovementsCheck);

                yield return SyncStep(SynchronizationSteps.SendingCreatedDocuments, PushCreatedDocuments, context, pullDeviceConfiguration, true, false);

                yield return SyncStep(SynchronizationSteps.TrackingData, PushTrackingEvents, context, pullDeviceConfiguration, true, false);

                var pullBusinessEntities = SyncExtensions.Lazy(SyncStep(SynchronizationSteps.RetrievingBusinessEntities, PullBusinessEntities, context, pullDeviceConfiguration, true, false));
                yield return () => pullBusinessEntities.Value;

                yield return SyncStep(SynchronizationSteps.RetrievingProducts, PullProducts, context, pullDeviceConfiguration, true, false);

                yield return SyncStep(SynchronizationSteps.SendingNotifications, PushNotifications, context, pullDeviceConfiguration, true, false);

                // Depends on business entities, so it is declared after them; a dependency
                // variable must be assigned before any step that names it.
                yield return SyncStep(SynchronizationSteps.PreparationEvents, PullPreparationEvents, context, pullBusinessEntities, true, false);
            }

            // ToList runs the local iterator to its end, so every SyncStep call above happens
            // here, before the first delegate is yielded.
            var steps = CreateSyncSequence().Select(step => SyncExtensions.Lazy(step)).ToList();
            foreach (var step in steps)
                yield return () => step.Value;

            // The after-main steps receive the combined main list as their dependency argument.
            var afterMainSequenceSteps = SyncExtensions.WhenAllIsSaidAndDone(steps);
            var followingSteps = CreateAfterMainSequenceSteps(context, afterMainSequenceSteps).Select(step => SyncExtensions.Lazy(step)).ToList();
            foreach (var step in followingSteps)
                yield return () => step.Value;

            // Finalization is given only the combined object of the following steps, not the main
            // list.
            var first = SyncExtensions.WhenAllIsSaidAndDone(followingSteps);
            yield return SyncStep(SynchronizationSteps.FinalizingSynchronization, FinalizeSynchronization, context, first, true, false);
        }
	}
}
