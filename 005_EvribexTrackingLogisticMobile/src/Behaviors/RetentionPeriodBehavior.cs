/*
 * Checks an Entry's text as a retention period of one to three digits. The result goes into the
 * read-only bindable IsValid, and the text turns red while it fails. Attaching subscribes to
 * TextChanged and detaching unsubscribes.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Behaviors
{
    public class RetentionPeriodBehavior : Behavior<Entry>
    {
        private static readonly Regex retentionRegex = new Regex("^[0-9]{1,3}$", RegexOptions.Compiled);
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(RetentionPeriodBehavior), false);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is Entry entry)
            {
                var value = entry.Text ?? string.Empty;

                // Input longer than three characters is undone by putting the previous text back,
                // which raises TextChanged again, so IsValid is recomputed from the restored text.
                // Typing a fourth digit into "123" restores "123".
                if (value.Length > 3)
                {
                    entry.Text = e.OldTextValue;
                    return;
                }

                IsValid = ValidateText(value);
                ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
            }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        /// <summary>
        /// Empty text and anything other than the digits 0 to 9 fail, so "" and "4a" are invalid
        /// while "0" and "365" pass.
        /// </summary>
        public static bool ValidateText(string input)
        {
            return retentionRegex.IsMatch(input);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
