/*
 * Helpers for deferred and throttled task execution. Lazy wraps a factory, and
 * WhenAllIsSaidAndDone delays starting and awaiting a set of lazy tasks until its own Value is
 * read. WaitAllEventually drains a task sequence with at most a given number pending, collects
 * faults, and throws only on a CriticalStepException or when the caller's predicate asks to stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Synchronization;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public static class SyncExtensions
    {
        public static Lazy<T> Lazy<T>(this Func<T> func) 
        {
            return new Lazy<T>(func);
        }

        public static Lazy<Task> WhenAllIsSaidAndDone(this IEnumerable<Lazy<Task>> laggers)
        {
            // Reading Value on the result forces every inner Lazy, which starts those tasks at
            // that moment, and then awaits them all.
            return Lazy<Task>(async () =>
            {
                await Task.WhenAll(laggers.Select(lg => lg.Value).ToArray());
            });
        }

        public static async Task WaitAllEventually(this IEnumerable<Task> tasks, int parrallelFactor = 10, Func<Exception, bool> stopsWaiting = null)
        {
            var waiting = new List<Task>();

            using (var enumerator = tasks.GetEnumerator())
            {
                var filled = false;

                var exes = new List<AggregateException>();

                while (!filled || waiting.Count > 0)
                {
                    // This throttles only if the sequence creates tasks as it is enumerated; with
                    // parrallelFactor 10 and 25 tasks, 10 are pulled first, then one more each
                    // time one completes.
                    while (!filled && waiting.Count < parrallelFactor)
                    {
                        filled = !enumerator.MoveNext();
                        if (!filled)
                            waiting.Add(enumerator.Current);
                    }

                    if (waiting.Count > 0)
                    {
                        var completed = await Task.WhenAny(waiting);

                        // Task.WhenAny does not throw for a faulted task, so faults are read here;
                        // a cancelled task is not faulted and is dropped without being recorded.
                        if (completed.IsFaulted)
                        {
                            exes.Add(completed.Exception);

                            // Stops on the first task whose fault the predicate accepts and
                            // throws that fault as the task raised it.
                            if (stopsWaiting != null && stopsWaiting(completed.Exception.InnerException))
                                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(completed.Exception.InnerException).Throw();
                        }

                        waiting.Remove(completed);
                    }
                }
                // Faults with no CriticalStepException at their base are swallowed; otherwise
                // every collected fault is thrown together as one flattened AggregateException.
                if (exes.Any())
                {
                    if (exes.Any(e => e.GetBaseException() is CriticalStepException))
                        throw new AggregateException(exes).Flatten();
                }
            }
        }
    }
}
