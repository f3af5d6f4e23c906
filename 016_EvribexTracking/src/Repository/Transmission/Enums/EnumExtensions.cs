using System;

namespace Evribex.Tracking.Repository.Transmission.Enums
{
    /// <summary>
    /// True when value is a TEnum, a name or number Enum.TryParse accepts whose value is defined, or an integral value
    /// defined in TEnum.
    /// </summary>
    static class EnumExtensions
    {
        public static bool IsEnumOf<TEnum>(this object value) where TEnum : struct, Enum
        {
            // Null always fails. Callers that allow null must test for it first.
            if (value == null) return false;
            if (value is TEnum) return true;
            try
            {
                if (value is string)
                {
                    // Parsing ignores case. Enum.TryParse also accepts numeric and comma-separated
                    // strings.
                    return Enum.TryParse(value as string, true, out TEnum t) && Enum.IsDefined(typeof(TEnum), t);
                }

                var t2 = typeof(TEnum);
                // Enum.ToObject throws for non-integral types such as double, and the catch turns
                // that into false.
                return Enum.IsDefined(t2, Enum.ToObject(t2, value));
            }
            catch { return false; }
        }
    }
}
