/*
 * A Xamarin.Forms Picker that takes an IDictionary as its source. It shows each value's ToString()
 * text as an item and exposes the matching dictionary key through the two-way SelectedItem
 * property. When the source changes, the item list is rebuilt with the selection handler detached,
 * and the index is then recomputed from the current key. When the user picks an item, the chosen
 * text is mapped back to its key. The updatingSelectedItem flag stops the key write and the index
 * write from setting off each other.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public class AdvancedPicker : Picker
    {
        // --- CONSTRUCTORS
        public AdvancedPicker() : base()
        {
            // User selections reach SelectedItem through this handler, which maps the picked text
            // back to a key.
            this.SelectedIndexChanged += this.AdvancedPicker_SelectedIndexChanged;
        }


        // --- BINDABLE PROPERTIES
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                propertyName: "ItemsSource",
                returnType: typeof(IDictionary),
                declaringType: typeof(AdvancedPicker),
                defaultValue: default(IDictionary),
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnItemsSourcePropertyChanged);

        public IDictionary ItemsSource
        {
            get
            {
                return (IDictionary)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(
                propertyName: "SelectedItem",
                returnType: typeof(object),
                declaringType: typeof(AdvancedPicker),
                defaultValue: default(object),
                defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: OnSelectedItemPropertyChanged);

        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }


        // --- BINDABLE PROPERTY BINDING CALLBACKS
        private static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null source leaves the existing items and selection as they are.
            if (newValue == null) return;

            if (newValue is IDictionary dictionary)
            {
                if (!(bindable is AdvancedPicker picker)) return;   // THIS SHOULDN'T HAPPEN
                // Detached so that clearing and refilling the list cannot write SelectedItem from
                // a partly built list.
                picker.SelectedIndexChanged -= picker.AdvancedPicker_SelectedIndexChanged;

                picker.Items.Clear();

                foreach (var key in dictionary.Keys)
                {
                    var item = dictionary[key].ToString();

                    // The text is the only way back to a key, so texts must be unique: a source
                    // such as {1:"A", 2:"A"} throws here.
                    if (picker.Items.Contains(item)) throw new Exception("Duplicate AdvancedPicker item description found ('" + item + "')");

                    picker.Items.Add(item);
                }

                picker.SelectedIndexChanged += picker.AdvancedPicker_SelectedIndexChanged;

                // Reapplies the current key to the rebuilt list, or clears the index if that key
                // no longer matches any text.
                UpdateSelectedIndex(picker);
            }
        }

        private static void OnSelectedItemPropertyChanged(BindableObject bindable, object value, object newValue)
        {
            UpdateSelectedIndex(bindable as AdvancedPicker);
        }


        // --- REALTIME DATA SYNC METHODS & CALLBACKS
        private bool updatingSelectedItem;

        void UpdateSelectedItem()
        {
            // With nothing selected, the key is cleared under the flag, so the index update this
            // triggers is not handled as a user pick.
            if (this.SelectedIndex < 0)
            {
                this.updatingSelectedItem = true;
                this.SelectedItem = null;
                this.updatingSelectedItem = false;
                return;
            }

            // The items are kept when the source becomes null, but no key can be found for them.
            if (this.ItemsSource == null) return;

            var item = this.Items[this.SelectedIndex];

            // The loop does not stop at the first hit, but duplicate texts are rejected while the
            // list is loaded, so at most one key matches.
            foreach (var key in this.ItemsSource.Keys)
            {
                if (item == this.ItemsSource[key].ToString())
                {
                    this.updatingSelectedItem = true;
                    this.SelectedItem = key;
                    this.updatingSelectedItem = false;
                }
            }
        }

        private void AdvancedPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips index changes made by this class's own updates, so only outside changes are
            // mapped back to a key.
            if (!this.updatingSelectedItem) UpdateSelectedItem();
        }

        private static void UpdateSelectedIndex(AdvancedPicker picker)
        {
            if (picker == null) return;

            if (picker.ItemsSource != null)
            {
                var index = -1;
                // The index stays -1 when there is no key, or when the key's lookup gives null or
                // text that is not in the list.
                if (picker.SelectedItem != null)
                {
                    for (int i = 0; i < picker.Items.Count; i++)
                    {
                        // Matches by display text. For example, with source {7:"Truck"} and
                        // SelectedItem 7, the lookup gives "Truck", and the index becomes that
                        // item's position.
                        if (picker.Items[i] == picker.ItemsSource[picker.SelectedItem]?.ToString())
                        {
                            index = i;
                        }
                    }
                }

                // Restores the previous flag rather than clearing it, because this can run inside
                // UpdateSelectedItem's own flagged write.
                var wasUpdating = picker.updatingSelectedItem;
                picker.updatingSelectedItem = true;
                picker.SelectedIndex = index;
                picker.updatingSelectedItem = wasUpdating;
            }
        }
    }
}
