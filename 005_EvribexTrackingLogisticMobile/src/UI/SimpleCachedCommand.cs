/*
 * A command whose CanExecute returns a stored answer instead of evaluating a delegate on every
 * query. ResetCommandCache re-evaluates that answer.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Controls;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public class SimpleCachedCommand : SimpleCommand
    {
        protected bool canExecuteCachedResult;

        protected Func<bool> canExecuteDelegate;

        public void ResetCommandCache()
        {
            // A null delegate counts as executable, so the cache becomes true.
            canExecuteCachedResult = canExecute?.Invoke() ?? true;
        }

        public SimpleCachedCommand(Action execute) : base(execute, null)
        {
            canExecuteCachedResult = true;
        }

        public SimpleCachedCommand(Action execute, Func<bool> canExecute) : base(execute, canExecute)
        {
            this.ResetCommandCache();
        }

        /// <summary>
        /// Changes in the underlying condition show here only after ResetCommandCache runs.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return canExecuteCachedResult;
        }
    }
}
