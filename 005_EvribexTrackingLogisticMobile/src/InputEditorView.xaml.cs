/*
 * Multi-line text input control that, while bound to an InputEditorViewModel, wires its
 * DynamicFieldEditor's Focused and Unfocused events to the inherited OnFocused and OnUnfocused
 * handlers.
 */
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class InputEditorView : DynamicPropertyControl
    {
        public InputEditorView() : base()
        {
            this.InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is InputEditorViewModel && this.DynamicFieldEditor != null)
            {
                this.DynamicFieldEditor.Focused += this.OnFocused;
                this.DynamicFieldEditor.Unfocused += this.OnUnfocused;
            }

            // A null binding context removes both handlers; a context of any other type leaves the
            // subscriptions as they are.
            if (this.BindingContext == null && this.DynamicFieldEditor != null)
            {
                this.DynamicFieldEditor.Focused -= this.OnFocused;
                this.DynamicFieldEditor.Unfocused -= this.OnUnfocused;
            }
        }
    }
}
