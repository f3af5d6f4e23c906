/*
 * Runs an action when a state snapshot differs between construction and disposal: the snapshot
 * function is called with true at construction and with false at each check, and the two results
 * are compared with Equals.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public class SnapshotChangeTriggeredAction : IDisposable
    {
        readonly object initialState;
        readonly Func<bool, object> snapshotTaker;
        readonly Action onChange;

        public SnapshotChangeTriggeredAction(Func<bool, object> takeSnapshot, Action action)
        {
            this.snapshotTaker = takeSnapshot;
            this.initialState = takeSnapshot(true);
            this.onChange = action;
        }

        public void ActOnChange()
        {
            // The first snapshot must not be null, since Equals is called on it; snapshot types
            // need value equality, or distinct objects with equal content count as a change.
            if (!this.initialState.Equals(this.snapshotTaker(false)))
                this.onChange();
        }

        public void Dispose()
        {
            this.ActOnChange();
        }
    }
}
