using System;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Selectable item; equality is by Key and Code only, so the Name and Value text never take
    /// part.
    /// </summary>
    public class Option : IEquatable<Option>
    {
        public string _name = string.Empty;
        public string Key { get; internal set; }

        public string Code { get; set; }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Names are translated on assignment, so Name holds the display text rather than
                // the raw value.
                this._name = Input.GetTranslatedValueFromResource(value);
            }
        }

        /// <summary>
        /// Gets the value of a option for the end user in a dynamic classe. 
        /// It will be shown as "Code - Value" if both Code and Name are supplied.
        /// It will show just the Name if it is the only provided field.
        /// It will show just the Code if both Code and Name are the same.
        /// It will show nothing (string.empty) if both Code and Name are null.
        /// This field is read-only.
        /// </summary>
        public string Value
        {
            get
            {
                // Name is never null in practice, since a null name reaches the translator on
                // assignment; a null Code makes Value fall back to Name alone.
                if (Code != null && Name != null)
                {
                    if (!Code.Equals(Name))
                    {
                        return Code + " - " + Name;
                    }
                    else
                    {
                        return Code;
                    }
                }
                else if (Name != null)
                {
                    return Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        
        public object Tag { get; set; }

        public string BusinessEntityTags { get; set; }

        public List<string> Barcodes { get; set; }

        public string ParentKey { get; set; }

        public bool Equals(Option other)
        {
            if (other is null)
            {
                return false;
            }

            return this.Key == other.Key && this.Code == other.Code;
        }
        
        public override bool Equals(object obj) => Equals(obj as Option);

        public override int GetHashCode()
            => string.Join(Key, new[] { Code }).GetHashCode();

        public override string ToString()
        {
            return Value;
        }
    }
}
