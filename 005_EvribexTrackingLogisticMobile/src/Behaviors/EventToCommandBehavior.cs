/*
 * Turns a view event into a command call through reflection. Attaching looks up the event named by
 * EventName on the view's runtime type and builds a delegate of that event's own handler type
 * bound to OnEvent. It then subscribes that delegate, and detaching removes the same delegate.
 * EventName is read once at attach time, so it must be set before the behavior is attached.
 */
namespace Evribex.Tracking.Logistic.Mobile.Behaviors
{
    using System;
    using System.Reflection;
    using System.Windows.Input;
    using Xamarin.Forms;

    /// <summary>
    /// Runs a command when the element raises the named event, with the event's arguments as the command parameter.
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private Delegate handler;
        private EventInfo eventInfo;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // The runtime type is searched, not View, so events declared by subclasses such as
            // Entry are found; an unknown name throws here and the behavior stays unattached.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                        ?? throw new ArgumentException($"{bindable.GetType().Name} has no event {EventName}");
            // OnEvent takes (object, object), so one method can back any handler type whose
            // parameters are reference types, for example EventHandler<TextChangedEventArgs>.
            handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // eventInfo is null when attaching failed, and then there is nothing to unsubscribe.
            eventInfo?.RemoveEventHandler(bindable, handler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // The event arguments are both the CanExecute test and the Execute parameter; a null
            // Command makes the event a no-op.
            if (Command?.CanExecute(eventArgs) == true)
            {
                Command.Execute(eventArgs);
            }
        }
    }
}
