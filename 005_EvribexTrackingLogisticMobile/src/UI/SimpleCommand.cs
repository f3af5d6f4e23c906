/*
 * Wraps a delegate as an ICommand for bindings, optionally gated by a predicate, and exposes
 * Visible and VisibleIfCanExecute as bindable properties. Changes to either are announced through
 * the base class's property-change notification. The predicate is not watched, so callers must
 * call RaiseCanExecuteChanged after its inputs change.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public class SimpleCommand : BaseNotificationObject, ICommand
    {
        protected readonly Func<bool> canExecute;
        protected readonly Action execute;
        protected bool visible = true;

        public SimpleCommand(Action execute)
            : this(execute, null)
        {
        }

        public SimpleCommand(Func<Task> execute, Func<bool> canExecute = null)
            : this(() => { Task.Run(execute); }, canExecute)
        {
        }

        public SimpleCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            visible = true;
        }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible != value)
                {
                    visible = value;
                    RaisePropertyChanged(VisibleMemberName);
                }
            }
        }
        /// <summary>
        /// Re-evaluates the predicate on every read and is only re-announced from
        /// RaiseCanExecuteChanged.
        /// </summary>
        public bool VisibleIfCanExecute => CanExecute(null);

        public void Execute(object parameter)
        {
            execute?.Invoke();
        }

        public virtual bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return canExecute == null || canExecute();
        }

        /// <summary>
        /// Names come from the property expressions, so they follow a property rename.
        /// </summary>
        public static readonly string VisibleMemberName =
            TypeHelper.InstancePropertyNameOf<SimpleCommand, bool>(c => c.Visible);

        public static readonly string VisibleIfCanExecuteName =
            TypeHelper.InstancePropertyNameOf<SimpleCommand, bool>(c => c.VisibleIfCanExecute);

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            // Both notices, including the VisibleIfCanExecute one, are raised only when
            // CanExecuteChanged has a subscriber.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
                
                RaisePropertyChanged(VisibleIfCanExecuteName);
            }
        }
    }
}
