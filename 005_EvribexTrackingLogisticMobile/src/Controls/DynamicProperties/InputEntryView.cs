/*
 * Builds a text or number field: an Entry whose text, keyboard and length come from the binding
 * context, wrapped in the shared label frame. The binding context must offer both the
 * InputEntryViewModel and the Input property names.
 */
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A text or number field of the preparation screen.
    /// </summary>
    public class InputEntryView : DynamicPropertyControl
    {
        public InputEntryView()
        {
            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, nameof(InputEntryViewModel.EntryText));
            entry.SetBinding(Entry.PlaceholderProperty, nameof(Input.Display));
            // Binding the Keyboard lets one control serve both text and numeric fields.
            entry.SetBinding(Entry.KeyboardProperty, nameof(InputEntryViewModel.KeyboardType));
            entry.SetBinding(Entry.MaxLengthProperty, nameof(Input.MaxLength));
            entry.SetBinding(IsEnabledProperty, nameof(Input.Enabled));
            entry.Focused += OnFocused;
            // This is the only field here wired to both focus events, so the base control hears
            // when editing ends.
            entry.Unfocused += OnUnfocused;
            Content = InputLayout.Create(entry);
        }
    }
}
