using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The common frame of a preparation field: its label and validation colour above the control.
    /// </summary>
    internal static class InputLayout
    {
        public static View Create(View control)
        {
            var label = new Label { FontAttributes = FontAttributes.Bold };
            label.SetBinding(Label.TextProperty, nameof(Input.Display));
            label.SetBinding(Label.TextColorProperty, nameof(Input.ValidationStatusColor));
            var layout = new StackLayout { Children = { label, control } };
            layout.SetBinding(VisualElement.IsVisibleProperty, nameof(Input.Visible));
            return layout;
        }
    }
}
