/*
 * Computes and checks mod-10 check digits, weighting digits alternately by 3 and 1 starting from
 * the digit just left of the check position. CheckDigit wraps an AI.TypeInfo so that its validator
 * also verifies the digit. ValidateCheckDigit compares CalculateCheckDigit with GetCheckDigit.
 * EnsureCheckDigit appends a digit to a code or overwrites the one at its position.
 */
using System;

namespace Evribex.Tracking.Logistic.GS1
{
    public static class GS1CheckDigit
    {
        internal static AI.TypeInfo CheckDigit(this AI.TypeInfo typeInfo, int? checkDigit = null)
        {
            // Fixed-length types default the check position to their length. Variable-length types
            // leave it null, and the validator then uses the string's own length, i.e. its last
            // character.
            checkDigit ??= (typeInfo.MinLength == typeInfo.MaxLength ? typeInfo.MaxLength : null);
            return typeInfo with
            {
                CheckDigit = checkDigit,

                Validator = (s, o) =>
                    typeInfo.Validator(s, o)
                    && ValidateCheckDigit((checkDigit ?? s.Length), s, o)
            };
        }

        /// <summary>
        /// Position length+1 computes the digit that would be appended after the code.
        /// </summary>
        public static int CalculateCheckDigit(string code)
            => CalculateCheckDigit(code.Length + 1, code);

        public static byte CalculateCheckDigit(int l, string code)
        {
            if (code == null)
                throw new ArgumentNullException(nameof(code));
            if (l <= 0)
                throw new ArgumentOutOfRangeException(nameof(l), "Invalid Check Digit position");
            if ((l - 1) > code.Length)
                throw new ArgumentOutOfRangeException(nameof(l), "Invalid code length");

            int sum = 0;

            // Positions are 1-based. Example: code "12", l=3: i=1 gives 2*3 because l-i=2 is even,
            // and i=0 gives 1*1. The sum is 7, so the digit is (10-7)%10=3.
            for (int i = (l - 2); i >= 0; i--)
            {
                sum += (code[i] - '0') * ((l - i) % 2 == 0 ? 3 : 1);
            }

            // The outer %10 turns 10 into 0 when the sum is already a multiple of ten.
            return (byte)((10 - sum % 10) % 10);
        }

        public static int? GetCheckDigit(int l, string code)
        {
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException(nameof(code));
            if (l <= 0)
                throw new ArgumentOutOfRangeException(nameof(l), "Invalid Check Digit position");
            // A position past the end falls back to the last character.
            if (l > code.Length)
                l = code.Length;

            return code[l - 1] - '0';
        }

        public static bool ValidateCheckDigit(int l, string code, ParseOptions options = ParseOptions.Default)
        {
            // Without the CheckDigitalSignatures flag, every code passes without any calculation.
            if (!options.HasFlag(ParseOptions.CheckDigitalSignatures))
                return true;

            var calculated = CalculateCheckDigit(l, code);
            var actual = GetCheckDigit(l, code);

            return calculated == actual;
        }

        public static string EnsureCheckDigit(this AI.IMetaData md, string code, EnsureCheckDigitMode mode = EnsureCheckDigitMode.SetOrAdd)
        {
            // Types without a check position are returned unchanged, except GTIN, which is then
            // treated as having its digit after the current last character.
            if (md.Type.CheckDigit == null && md.AI != ApplicationIdentifier.Gtin)
                return code;

            var cdi = (md.Type.CheckDigit ?? (code.Length + 1));

            // SetOnly requires the code to already reach the check position; the other modes also
            // accept a code one character short of it.
            if (code.Length < (cdi - (mode == EnsureCheckDigitMode.SetOnly ? 0 : 1)))
                throw new ArgumentException($"The code '{code}' is too short for AI {md.AI}.");
            if (code.Length > md.Type.MaxLength)
                throw new ArgumentException($"The code '{code}' is too long for AI {md.AI}.");

            var digit = (char)('0' + CalculateCheckDigit(cdi, code));

            // Exactly one short and not SetOnly means append; any other accepted length overwrites
            // the character at the position.
            if (code.Length == (cdi - 1) && mode != EnsureCheckDigitMode.SetOnly)
                return code + digit;

            char[] cc = code.ToCharArray();
            cc[cdi - 1] = digit;
            return new string(cc);
        }

        public enum EnsureCheckDigitMode
        {
            SetOrAdd,
            AddOnly,
            SetOnly,
        }
    }
}
