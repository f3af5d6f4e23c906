namespace Evribex.Tracking.Logistic.Mobile.Behaviors
{
    using System;
    using Xamarin.Forms;

    /// <summary>
    /// base to create a behaviorr and get only the specialized associated object
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        /// <summary>
        /// gets the associated object
        /// </summary>
        public T AssociatedObject { get; private set; }

        /// <inheritdoc />
        /// <summary>
        /// when the behaviors are attached to an object, the parent is set as 'bindable' and then used as access point
        /// inside the other methods (instead of the _bindable field which restricted data methods acess
        /// </summary>
        /// <param name="bindable"></param>
        protected override void OnAttachedTo(T bindable)
        {
            // A behavior does not take the element's binding context by itself, so it is copied
            // here. It is kept in step by the handler below.
            base.OnAttachedTo(bindable);
            this.AssociatedObject = bindable;

            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            // Unsubscribed in OnDetachingFrom, so the element stops calling into a detached
            // behavior.
            bindable.BindingContextChanged += this.OnBindingContextChanged;
        }

        /// <inheritdoc />
        /// <summary>
        /// also removed all associations
        /// </summary>
        /// <param name="bindable"></param>
        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= this.OnBindingContextChanged;
            AssociatedObject = default(T);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // After detaching, AssociatedObject is default, so the context becomes null.
            BindingContext = this.AssociatedObject?.BindingContext;
        }
    }
}
