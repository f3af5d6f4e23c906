/*
 * A button that, on its parent's first size change, fixes its own requested size to its current
 * size plus padding, and then stops listening.
 */
using System;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public class Button : Xamarin.Forms.Button
    {
        /// <summary>
        /// The parent whose SizeChanged is subscribed; it is unhooked on re-parenting.
        /// </summary>
        private VisualElement parent;

        protected override void OnParentSet()
        {
            if (parent != null)
            {
                parent.SizeChanged -= parent_SizeChanged;
            }

            base.OnParentSet();

            parent = Parent as VisualElement;

            if (parent != null)
            {
                parent.SizeChanged += parent_SizeChanged;
            }
        }

        private void parent_SizeChanged(object sender, EventArgs e)
        {
            // With Width 100 and Padding left and right of 10 each, WidthRequest becomes 120.
            WidthRequest = Width + Padding.Left + Padding.Right;
            HeightRequest = Height + Padding.Top + Padding.Bottom;

            if (parent != null)
            {
                // Unhooked after the first call, so the size is fixed only once per parent.
                parent.SizeChanged -= parent_SizeChanged;
            }
        }
    }
}
