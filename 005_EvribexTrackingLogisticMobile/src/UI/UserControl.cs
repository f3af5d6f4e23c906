/*
 * Base content view that adds a lookup of the nearest ancestor of a given element type by walking
 * up the Parent chain.
 */
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public class UserControl : ContentView
    {
        public UserControl()
        {
        }

        protected TView FindViewParentOfType<TView>() where TView : Element
        {
            for (var view = Parent; view != null; view = view.Parent)
            {
                if (view is TView)
                {
                    return view as TView;
                }
            }

            // Null when no ancestor matches or the view has no parent yet.
            return default(TView);
        }
    }
}
