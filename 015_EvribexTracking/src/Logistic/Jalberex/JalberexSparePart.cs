/*
 * Models a fixed-layout spare-part label: a 10-character product code, a 7-digit quantity, the
 * literal "RT", a one-digit unit level and a 12-character serial. TryParse matches that layout,
 * converts the groups and rejects unknown levels before the constructor validates them again. Code
 * and ToString rebuild the same layout with the quantity zero-padded. The extension class maps the
 * unit level to and from display names.
 */
using System;
using System.Text.RegularExpressions;

using System.Diagnostics.CodeAnalysis;

namespace Evribex.Tracking.Logistic.Jalberex
{

    public class JalberexSparePart
    {

        /// <summary>
        /// The whole label is 32 characters; \w accepts letters, digits and underscore, so both
        /// codes may be alphanumeric.
        /// </summary>
        static readonly Regex jalberexPalletRegex = new Regex($@"^(?<AI240>\w{{10}})(?<AI37>\d{{7}})RT(?<AI243>\d{{1}})(?<AI21>\w{{12}})$", RegexOptions.Compiled);

        public string ProductCode { get; }
        public int Quantity { get; }
        public JalberexUnitTypeLevel UnitLevel { get; }
        public string UnitTypeLevel => UnitLevel.ToUnitType();
        public string Serial { get; }
        /// <summary>
        /// D7 restores leading zeros, e.g. quantity 42 becomes "0000042", so a parsed label
        /// rebuilds to the same length.
        /// </summary>
        public string Code => $"{ProductCode}{Quantity:D7}RT{(byte)UnitLevel}{Serial}";

        public JalberexSparePart(string productCode, int quantity, JalberexUnitTypeLevel unitLevel, string serial)
        {
            if (productCode is not { Length: 10 }) throw new ArgumentException("Product code must be 10 characters long", nameof(productCode));
            // The range includes 0 and 9999999, the largest value that fits in seven digits.
            if (quantity < 0 || quantity > 9999999) throw new ArgumentOutOfRangeException(nameof(quantity), "Quantity must be greater than 0 and less than 9999999");
            if (serial is not { Length: 12 }) throw new ArgumentException("AI21 must be 12 characters long", nameof(serial));
            // Undefined is a declared member but is still refused as a real level.
            if (!Enum.IsDefined(typeof(JalberexUnitTypeLevel), unitLevel) || unitLevel == JalberexUnitTypeLevel.Undefined) throw new ArgumentOutOfRangeException(nameof(unitLevel), "Unknown Unit Level");
            ProductCode = productCode;
            Quantity = quantity;
            UnitLevel = unitLevel;
            Serial = serial;
        }

        public static bool TryParse(string itemCode, [NotNullWhen(true)] out JalberexSparePart? parsedCode)
        {
            parsedCode = default;

            if (String.IsNullOrEmpty(itemCode))
                return false;

            var match = jalberexPalletRegex.Match(itemCode);
            if (!match.Success)
                return false;

            var gg = match.Groups;

            var ai240 = gg["AI240"].Value;
            // Seven digits never exceed int's range, so this parse does not overflow.
            var ai37 = int.Parse(gg["AI37"].Value);
            var ai243 = (JalberexUnitTypeLevel)byte.Parse(gg["AI243"].Value);
            var ai21 = gg["AI21"].Value;

            // The level is checked here so that a bad digit returns false instead of letting the
            // constructor throw.
            if (!Enum.IsDefined(typeof(JalberexUnitTypeLevel), ai243) || ai243 == JalberexUnitTypeLevel.Undefined) return false;

            parsedCode = new JalberexSparePart(ai240, ai37, ai243, ai21);
            return true;
        }

        public override string ToString() => Code;

    }

    public static class JalberexUnitTypeLevelExtensions
    {
        /// <summary>
        /// Levels without a display name, including Undefined, map to null.
        /// </summary>
        public static string? ToUnitType(this JalberexUnitTypeLevel level)
        {
            return level switch
            {
                JalberexUnitTypeLevel.SparePart => "Spare Part",
                JalberexUnitTypeLevel.Box1 => "Box 1",
                JalberexUnitTypeLevel.Box2 => "Box 2",
                JalberexUnitTypeLevel.Pallet => "Pallet",
                _ => null
            };
        }

        /// <summary>
        /// Inverse of ToUnitType; matching is exact and case-sensitive, and any other string,
        /// including null, gives Undefined.
        /// </summary>
        public static JalberexUnitTypeLevel ToDorlatraUnitTypeLevel(this string unitType)
        {
            return unitType switch
            {
                "Spare Part" => JalberexUnitTypeLevel.SparePart,
                "Box 1" => JalberexUnitTypeLevel.Box1,
                "Box 2" => JalberexUnitTypeLevel.Box2,
                "Pallet" => JalberexUnitTypeLevel.Pallet,
                _ => JalberexUnitTypeLevel.Undefined
            };
        }
    }
}
