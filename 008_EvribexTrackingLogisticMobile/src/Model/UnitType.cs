/*
 * A named packaging unit with a localized name and unit count. Equality ignores the localized
 * name.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class UnitType : IEquatable<UnitType>
    {
        public UnitType(string name, string nameLocalized, int nbUnits)
        {
            Name = name;
            NameLocalized = nameLocalized;
            NbUnits = nbUnits;
        }

        public string Name { get; set; }
        public string NameLocalized { get; set; }
        public int NbUnits { get; set; }

        /// <summary>
        /// Two unit types match when Name and NbUnits are equal, whatever NameLocalized holds.
        /// </summary>
        public bool Equals(UnitType other)
        {
            return other.Name.Equals(Name) && other.NbUnits == NbUnits;
        }

        /// <summary>
        /// Hashes the same fields Equals compares, joined as text: Name "Box" with NbUnits 12
        /// hashes the string "Box12".
        /// </summary>
        public override int GetHashCode()
        {
            return $"{Name}{NbUnits}".GetHashCode();
        }
    }
}
