/*
 * Builds a static table of GS1 application identifier definitions, each pairing an identifier enum
 * value with its numeric codes, an optional text alias and a TypeInfo that gives a character
 * class, a length range and a validator delegate. The factory helpers Digit, XChar, YChar,
 * DigitThenXChar and Or build anchored regex patterns and closures, and InClass caches compiled
 * Regex objects in one shared dictionary keyed by pattern text. Validation runs from
 * MetaData.Validate into the TypeInfo validator, which reads the ParseOptions flags: with
 * CheckTypes it matches the regex, and with only CheckLengths it compares the length bounds.
 * Static fields initialize in textual order, so compiledRegex must stay declared above
 * GtinInElementString and Definitions, whose initializers call InClass. Extension methods convert
 * identifiers to and from their numeric string form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Logistic.GS1
{
	/// <summary>
	/// GS1 Barcode Application Identifiers database.
	/// Enames of Application Identifiers, their definitions, and regex constraints.
	/// Component and message design  [link](https://qrcode.tec-it.com/en/GS1-Element-Strings)
	/// </summary>
	public static class AI
	{

		/// <summary>
		/// AI Character Set #82 3.11.1-3
		/// Represents a type of character class used in barcodes.
		/// </summary>
		public enum CharClass : byte
		{
			/// <summary>
			/// Represents the character class for digits.
			/// </summary>
			Digit = 1, // also Bool

			/// <summary>
			/// Represents the Y character class in barcode encoding.
			/// </summary>
			YChar = 2,

			/// <summary>
			/// Represents the character class for X characters.
			/// Includes: Alpha + HexDig + LowerAlpha + UpperAlpha + Digit + XSymbol
			/// </summary>
			XChar = 3
		}

		/// <summary>
		/// Holds character-class bodies without the surrounding brackets; InClass and
		/// DigitThenXChar concatenate them and wrap them in [ ] to form a single class.
		/// </summary>
		private static class CharClassRegex
		{
			public const string Digit = "0-9";
			public const string Bool = "1-2";
			public const string UpperAlpha = "A-Z";
			public const string LowerAlpha = "a-z";
			public const string Alpha = "A-Za-z";
			public const string HexDig = "0-9A-F";
			/// <summary>
			/// Verbatim string escaped for use inside a regex character class; the doubled quote is
			/// one quote, and the hyphen between the comma and the escaped dot forms a range
			/// covering comma, hyphen and dot, so adding characters next to it changes what
			/// matches.
			/// </summary>
			public const string XSymbol = @"!""#\$%&'\(\)\*\+,-\./:;<=>\?@\[\\\]\^_`";
			public const string YSymbol = @"-#/";
			/// <summary>
			/// Concatenation of bodies, e.g. "0-9" + "A-Za-z" + symbols, which is valid only inside
			/// one bracket pair.
			/// </summary>
			public const string XChar = Digit + Alpha + XSymbol;
			public const string YChar = Digit + UpperAlpha + YSymbol;
		}
		/// <summary>
		/// Cache shared by every InClass call so identical patterns such as the many Digit(6)
		/// definitions reuse one compiled Regex; it is filled while the static initializers run.
		/// </summary>
		private static readonly Dictionary<string, Regex> compiledRegex = new();

		/// <summary>
		/// Formats the enum's numeric value with at least two digits: 1 gives "01", 400 gives
		/// "400", 3103 gives "3103".
		/// </summary>
		public static string ToIdString(this ApplicationIdentifier ai) => ((int)ai).ToString("D2");

		/// <summary>
		/// Throws on null or on fewer than two characters; otherwise any text int.TryParse accepts
		/// is cast to the enum without checking that such a member exists, e.g. "3103" gives 3103,
		/// while "gtin" returns false with Unknown.
		/// </summary>
		public static bool TryParseId(this string id, out ApplicationIdentifier ai)
		{
			if (id is null)
				throw new ArgumentNullException(nameof(id));
			if (id.Length < 2)
				throw new ArgumentException("Invalid length", nameof(id));

			if (int.TryParse(id, out int number))
			{
				ai = (ApplicationIdentifier)number;
				return true;
			}

			ai = ApplicationIdentifier.Unknown;
			return false;
		}

		/// <summary>
		/// Inclusive range: IdRange(7030, 7039) yields ten codes, 7030 through 7039; max below min
		/// makes the count negative and Enumerable.Range throws.
		/// </summary>
		private static ushort[] IdRange(ushort min, ushort max)
		=> Enumerable.Range(min, max - min + 1).Select(id => (ushort)id).ToArray();

		/// <summary>
		/// Builds an anchored single-class pattern and a validator closure over min, max and the
		/// cached regex; when max is null the length is exact and MaxLength becomes min.
		/// </summary>
		internal static TypeInfo InClass(CharClass charClass, int min, int? max = default)
		{
			string symbol = charClass switch
			{
				CharClass.Digit => CharClassRegex.Digit,
				CharClass.XChar => CharClassRegex.XChar,
				CharClass.YChar => CharClassRegex.YChar,
				_ => throw new ArgumentOutOfRangeException(nameof(charClass))
			};

			// Examples: Digit(6) gives "^[0-9]{6}$" and XChar(1, 20) gives "^[<XChar
			// body>]{1,20}$"; the tripled braces emit literal quantifier braces around the
			// interpolated numbers.
			string regexStr = max is null
				? $"^[{symbol}]{{{min}}}$"
				: $"^[{symbol}]{{{min},{max}}}$";

			// Compiles each distinct pattern only once and stores it before use.
			if (!compiledRegex.TryGetValue(regexStr, out var regex))
				compiledRegex[regexStr] = regex = new Regex(regexStr, RegexOptions.Compiled | RegexOptions.CultureInvariant);

			bool Validator(string s, ParseOptions o)
			{
				// The cheap length test runs only when CheckLengths is set and CheckTypes is not,
				// because the regex quantifier already enforces length. With neither flag every
				// string passes; e.g. Digit(6) with "12345" fails under CheckLengths alone but
				// passes with no flags.
				if (!o.HasFlag(ParseOptions.CheckTypes) &&
					o.HasFlag(ParseOptions.CheckLengths) &&
					(s.Length < min ||
					 max.HasValue && s.Length > max)) // skip Regex on length mismatch
				{
					return false;
				}

				// Anchored match checks both the character class and the length in one step.
				if (o.HasFlag(ParseOptions.CheckTypes) && !regex.IsMatch(s)) // may be somewhat expensive
					return false;

				return true;
			}

			// CheckDigit stays unset here; the Regex field carries the pattern text for callers
			// that want it.
			return new(charClass, min, max ?? min, Validator, Regex: regexStr);
		}
		private static TypeInfo Digit(int min, int? max = default)
		=> InClass(CharClass.Digit, min, max);
		private static TypeInfo XChar(int min, int? max = default)
		=> InClass(CharClass.XChar, min, max);
		private static TypeInfo YChar(int min, int? max = default)
		=> InClass(CharClass.YChar, min, max);
		/// <summary>
		/// Pattern of a fixed run of digits followed by a variable run of XChar, e.g. (13, 0, 17)
		/// accepts lengths 13 to 30 and reports class XChar.
		/// </summary>
		private static TypeInfo DigitThenXChar(int digitLength, int xcharMin, int xcharMax)
		{
			// Unlike InClass, this pattern is not stored in compiledRegex; the static
			// Regex.IsMatch below relies on the library's own pattern cache.
			string regex = $"^[{CharClassRegex.Digit}]{{{digitLength}}}" +
					$"[{CharClassRegex.XChar}]{{{xcharMin},{xcharMax}}}$";

			bool Validator(string s, ParseOptions o)
			{
				// Same flag logic as InClass, with bounds of digitLength plus the XChar minimum
				// and maximum.
				if (!o.HasFlag(ParseOptions.CheckTypes) &&
					o.HasFlag(ParseOptions.CheckLengths) &&
					(s.Length < digitLength + xcharMin ||
					 s.Length > digitLength + xcharMax)) // skip Regex on length mismatch
				{
					return false;
				}
				if (o.HasFlag(ParseOptions.CheckTypes) && !Regex.IsMatch(s, regex)) // may be somewhat expensive
					return false;

				return true;
			};
			// MinLength and MaxLength include the digit prefix, so the 13-digit prefix with 0 to
			// 17 characters reports 13 and 30.
			return new(CharClass.XChar, digitLength + xcharMin, digitLength + xcharMax, Validator, Regex: regex);
		}
		/// <summary>
		/// Combines alternatives: a value is valid if any alternative's validator accepts it under
		/// the same options.
		/// </summary>
		private static TypeInfo Or(params TypeInfo[] types)
		{
			bool Validator(string s, ParseOptions o) => types.Any(c => c.Validator(s, o));
			// Class takes the highest enum value (Digit 1 < YChar 2 < XChar 3), so the broadest
			// class wins, and the lengths span all alternatives. For Or(Digit(8), Digit(12, 14))
			// this gives Digit with 8 to 14, so a length of 10 fits the bounds yet fails both
			// validators. No Regex is set, and an empty argument list makes Max throw.
			return new(
				types.Max(t => (CharClass)t.Class),
				types.Min(t => t.MinLength),
				types.Max(t => t.MaxLength),
				Validator);
		}

		/// <summary>
		/// Defines AIs that are already dissected into elements,
		/// and this MetaData represents GtinInElementString element.
		/// It is the "Validator" member defined in GTIN
		/// but GTIN is clearly out-of-normal-range compared with others
		/// thus sqeezed here for unified way of handling.
		/// </summary>
		public static IMetaData GtinInElementString = new MetaData(ApplicationIdentifier.Gtin)
		{
			DeprecatedAlias = "gtin",
			Type = Digit(14).CheckDigit()
		};

		/// <summary>
		/// GS1 Barcode Application Identifiers
		/// pay attention on order
		/// </summary>
		public static IEnumerable<IMetaData> Definitions { get; } =
		[
			new MetaData(ApplicationIdentifier.Gtin)
			{
				// Accepts 8 digits or 12 to 14 digits, while GtinInElementString, which shares
				// this alias, accepts exactly 14.
				DeprecatedAlias = "gtin",
				Type = Or(Digit(8), Digit(12, 14)).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.Itip)
			{
				DeprecatedAlias = "itip",
				Type = Digit(18),
			},
			new MetaData(ApplicationIdentifier.Gmn)
			{
				DeprecatedAlias = "gmn",
				Type = XChar(1, 25),
			},
			new MetaData(ApplicationIdentifier.Cpid)
			{
				DeprecatedAlias = "cpid",
				Type = YChar(1, 30),
			},
			new MetaData(ApplicationIdentifier.ShipTo)
			{
				DeprecatedAlias = "shipTo",
				Type = Digit(13).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.BillTo)
			{
				DeprecatedAlias = "billTo",
				Type = Digit(13).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.PurchasedFrom)
			{
				DeprecatedAlias = "purchasedFrom",
				Type = Digit(13).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.ShipFor)
			{
				DeprecatedAlias = "shipFor",
				Type = Digit(13).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.Gln)
			{
				DeprecatedAlias = "gln",
				Type = Digit(13).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.PayTo)
			{
				DeprecatedAlias = "payTo",
				Type = Digit(13),
			},
			new MetaData(ApplicationIdentifier.GlnProd)
			{
				DeprecatedAlias = "glnProd",
				Type = Digit(13).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.PGln)
			{
				DeprecatedAlias = "pgln",
				Type = Digit(13).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.Gsrnp)
			{
				DeprecatedAlias = "gsrnp",
				Type = Digit(18).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.Gsrn)
			{
				DeprecatedAlias = "gsrn",
				Type = Digit(18).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.Gcn)
			{
				DeprecatedAlias = "gcn",
				Type = Digit(13, 25).CheckDigit(13),
			},
			new MetaData(ApplicationIdentifier.Sscc)
			{
				DeprecatedAlias = "sscc",
				Type = Digit(18).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.Gdti)
			{
				DeprecatedAlias = "gdti",
				Type = DigitThenXChar(13, 0, 17).CheckDigit(13),
			},
			new MetaData(ApplicationIdentifier.Ginc)
			{
				DeprecatedAlias = "ginc",
				Type = XChar(1, 30),
			},
			new MetaData(ApplicationIdentifier.Gsin)
			{
				DeprecatedAlias = "gsin",
				Type = Digit(17).CheckDigit(),
			},
			new MetaData(ApplicationIdentifier.Grai)
			{
				DeprecatedAlias = "grai",
				Type = DigitThenXChar(14, 0, 16).CheckDigit(14),
			},
			new MetaData(ApplicationIdentifier.Giai)
			{
				DeprecatedAlias = "giai",
				Type = XChar(1, 30),
			},
			new MetaData(ApplicationIdentifier.Cpv)
			{
				DeprecatedAlias = "cpv",
				Type = XChar(1, 20),
			},
			new MetaData(ApplicationIdentifier.Lot)
			{
				DeprecatedAlias = "lot",
				Type = XChar(1, 20),
			},
			new MetaData(ApplicationIdentifier.Ser)
			{
				DeprecatedAlias = "ser",
				Type = XChar(0, 20),
			},
			new MetaData(ApplicationIdentifier.Cpsn)
			{
				DeprecatedAlias = "cpsn",
				Type = XChar(1, 12),
			},
			new MetaData(ApplicationIdentifier.Glnx)
			{
				DeprecatedAlias = "glnx",
				Type = XChar(1, 20),
			},
			new MetaData(ApplicationIdentifier.RefNo)
			{
				DeprecatedAlias = "refno",
				Type = XChar(1, 25),
			},
			new MetaData(ApplicationIdentifier.Srin)
			{
				DeprecatedAlias = "srin",
				Type = Digit(1, 10),
			},
			new MetaData(ApplicationIdentifier.TpxCode)
			{
				DeprecatedAlias = "tpx-code",
				Type = XChar(1, 28),
				ReservedAlias = true
			},

			new MetaData(ApplicationIdentifier.UicExt)
			{
				DeprecatedAlias = "uic-ext",
				Type = DigitThenXChar(1,3,3),
				ReservedAlias = true
			},

			new MetaData(ApplicationIdentifier.NetWeightVmti)
			{
				DigitIds = new ushort[]{3100, 3101, 3102, 3103, 3104, 3105,
					3200, 3201, 3202, 3203, 3204, 3205,
					3560, 3561, 3562, 3563, 3564, 3565,
					3570, 3571, 3572, 3573, 3574, 3575},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.LengthVmti)
			{
				DigitIds = new ushort[]{3110, 3111, 3112, 3113, 3114, 3115,
					3210, 3211, 3212, 3213, 3214, 3215,
					3220, 3221, 3222, 3223, 3224, 3225,
					3230, 3231, 3232, 3233, 3234, 3235},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.WidthVmti)
			{
				DigitIds = new ushort[]{3120, 3121, 3122, 3123, 3124, 3125,
					3240, 3241, 3242, 3243, 3244, 3245,
					3250, 3251, 3252, 3253, 3254, 3255,
					3260, 3261, 3262, 3263, 3264, 3265},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.DepthVmti)
			{
				DigitIds = new ushort[]{3130, 3131, 3132, 3133, 3134, 3135,
					3270, 3271, 3272, 3273, 3274, 3275,
					3280, 3281, 3282, 3283, 3284, 3285,
					3290, 3291, 3292, 3293, 3294, 3295},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.AreaVmti)
			{
				DigitIds = new ushort[]{3140, 3141, 3142, 3143, 3144, 3145,
					3500, 3501, 3502, 3503, 3504, 3505,
					3510, 3511, 3512, 3513, 3514, 3515,
					3520, 3521, 3522, 3523, 3524, 3525},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.NetVolumeVmti)
			{
				DigitIds = new ushort[]{3150, 3151, 3152, 3153, 3154, 3155,
					3160, 3161, 3162, 3163, 3164, 3165,
					3600, 3601, 3602, 3603, 3604, 3605,
					3610, 3611, 3612, 3613, 3614, 3615,
					3640, 3641, 3642, 3643, 3644, 3645,
					3650, 3651, 3652, 3653, 3654, 3655,
					3660, 3661, 3662, 3663, 3664, 3665},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.MassPerUnitAreaVmti)
			{
				DigitIds = new ushort[]{3370, 3371, 3372, 3373, 3374, 3375  },
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.GrossWeight)
			{
				DigitIds = new ushort[]{3300, 3301, 3302, 3303, 3304, 3305,
					3400, 3401, 3402, 3403, 3404, 3405},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.LogisticLength)
			{
				DigitIds = new ushort[]{3310, 3311, 3312, 3313, 3314, 3315,
					3410, 3411, 3412, 3413, 3414, 3415,
					3420, 3421, 3422, 3423, 3424, 3425,
					3430, 3431, 3432, 3433, 3434, 3435},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.LogisticWidth)
			{
				DigitIds = new ushort[]{3320, 3321, 3322, 3323, 3324, 3325,
					3440, 3441, 3442, 3443, 3444, 3445,
					3450, 3451, 3452, 3453, 3454, 3455,
					3460, 3461, 3462, 3463, 3464, 3465},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.LogisticDepth)
			{
				DigitIds = new ushort[]{3330, 3331, 3332, 3333, 3334, 3335,
					3470, 3471, 3472, 3473, 3474, 3475,
					3480, 3481, 3482, 3483, 3484, 3485,
					3490, 3491, 3492, 3493, 3494, 3495},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.LogisticArea)
			{
				DigitIds = new ushort[]{3340, 3341, 3342, 3343, 3344, 3345,
					3530, 3531, 3532, 3533, 3534, 3535,
					3540, 3541, 3542, 3543, 3544, 3545,
					3550, 3551, 3552, 3553, 3554, 3555},
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.LogisticVolume)
			{
				DigitIds = new ushort[]{3350, 3351, 3352, 3353, 3354, 3355,
					3360, 3361, 3362, 3363, 3364, 3365,
					3620, 3621, 3622, 3623, 3624, 3625,
					3630, 3631, 3632, 3633, 3634, 3635,
					3670, 3671, 3672, 3673, 3674, 3675,
					3680, 3681, 3682, 3683, 3684, 3685,
					3690, 3691, 3692, 3693, 3694, 3695, },
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.Processor)
			{
				DigitIds = IdRange(7030, 7039),
				Type = DigitThenXChar(3, 0, 27)
			},
			new MetaData(ApplicationIdentifier.Content)
			{
				Type = Digit(14).CheckDigit()
			},
			new MetaData(ApplicationIdentifier.ProdDate)
			{
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.DueDate)
			{
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.PackDate)
			{
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.BestBeforeDate)
			{
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.SellByDate)
			{
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.FirstFreezeDate)
			{
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.HarvestDate)
			{
				Type = Digit(6, 12)
			},
			new MetaData(ApplicationIdentifier.PricePerUnit)
			{
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.Variant)
			{
				Type = Digit(2)
			},
			new MetaData(ApplicationIdentifier.VarCount)
			{
				Type = Digit(1, 8)
			},
			new MetaData(ApplicationIdentifier.Count)
			{
				Type = Digit(1, 8)
			},
			new MetaData(ApplicationIdentifier.Mutual)
			{
				Type = XChar(1, 30)
			},
			new MetaData(ApplicationIdentifier.AdditionalProductId)
			{
				Type = XChar(1, 30)
			},
			new MetaData(ApplicationIdentifier.CustPartNo)
			{
				Type = XChar(1, 30)
			},
			new MetaData(ApplicationIdentifier.MtoVariant)
			{
				Type = Digit(1, 6)
			},
			new MetaData(ApplicationIdentifier.Pcn)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.SecondarySerial)
			{
				Type = XChar(1, 30)
			},
			new MetaData(ApplicationIdentifier.RefToSource)
			{
				Type = XChar(1, 30)
			},
			new MetaData(ApplicationIdentifier.Amount)
			{
				DigitIds = IdRange(3900, 3905),
				Type = Digit(1, 15)
			},
			new MetaData(ApplicationIdentifier.AmountIso)
			{
				DigitIds = IdRange(3910, 3915),
				Type = Digit(4, 18)
			},
			new MetaData(ApplicationIdentifier.Price)
			{
				DigitIds = IdRange(3920, 3925),
				Type = Digit(1, 15)
			},
			new MetaData(ApplicationIdentifier.PriceIso)
			{
				DigitIds = IdRange(3930, 3935),
				Type = Digit(4, 18)
			},
			new MetaData(ApplicationIdentifier.PercentOff)
			{
				DigitIds = new ushort[]{
					3940, 3941, 3942, 3943, 3944, 3945
				},
				Type = Digit(4)
			},
			new MetaData(ApplicationIdentifier.OrderNumber)
			{
				DigitIds = new ushort[]{400},
				Type = XChar(1, 30)
			},
			new MetaData(ApplicationIdentifier.Route)
			{
				DigitIds = new ushort[]{403},
				Type = XChar(1, 30)
			},
			new MetaData(ApplicationIdentifier.ShipToPost)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.ShipToPostIso)
			{
				Type = DigitThenXChar(3, 0, 9),
			},
			new MetaData(ApplicationIdentifier.Origin)
			{
				Type = Digit(3)
			},
			new MetaData(ApplicationIdentifier.CountryProcess)
			{
				Type = Digit(3)
			},
			new MetaData(ApplicationIdentifier.CountryFullProcess)
			{
				Type = Digit(3)
			},
			new MetaData(ApplicationIdentifier.CountryInitialProcess)
			{
				Type = Digit(4, 15),
			},
			new MetaData(ApplicationIdentifier.CountryDisassembly)
			{
				Type = Digit(4, 15)
			},
			new MetaData(ApplicationIdentifier.OriginSubdivision)
			{
				Type = XChar(1, 3)
			},
			new MetaData(ApplicationIdentifier.NhrnPzn)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.NhrnCip)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.NhrnCn)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.NhrnDrn)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.NhrnAim)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.Nsn)
			{
				Type = Digit(13)
			},
			new MetaData(ApplicationIdentifier.MeatCut)
			{
				Type = XChar(1, 30)
			},
			new MetaData(ApplicationIdentifier.ActivePotency)
			{
				Type = Digit(1, 4)
			},
			new MetaData(ApplicationIdentifier.CatchArea)
			{
				Type = XChar(1, 12)
			},
			new MetaData(ApplicationIdentifier.AquaticSpecies)
			{
				Type = XChar(1, 3)
			},
			new MetaData(ApplicationIdentifier.FishingGearType)
			{
				Type = XChar(1, 10)
			},
			new MetaData(ApplicationIdentifier.ProdMethod)
			{
				Type = XChar(1, 2)
			},
			new MetaData(ApplicationIdentifier.RefurbLot)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.FuncStat)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.RevStat)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.GiaiAssembly)
			{
				Type = XChar(1, 30)
			},
			new MetaData(ApplicationIdentifier.CertificationRef)
			{
				DigitIds = IdRange(7230, 7239),
				Type = XChar(3, 30)
			},
			new MetaData(ApplicationIdentifier.Dimensions)
			{
				Type = Digit(14)
			},
			new MetaData(ApplicationIdentifier.CmtNo)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.Iban)
			{
				Type = XChar(1, 34)
			},
			new MetaData(ApplicationIdentifier.ProdTime)
			{
				Type = Digit(8, 12)
			},
			new MetaData(ApplicationIdentifier.OpticalSensor)
			{
				Type = XChar(1, 50)
			},
			new MetaData(ApplicationIdentifier.Version)
			{
				Type = XChar(1, 20)
			},
			new MetaData(ApplicationIdentifier.ItipContent)
			{
				Type = Digit(18).CheckDigit(14),
			},
			new MetaData(ApplicationIdentifier.CouponIdna)
			{
				Type = XChar(1, 70)
			},
			new MetaData(ApplicationIdentifier.Points)
			{
				Type = Digit(4)
			},
			new MetaData(ApplicationIdentifier.PaperlessCouponIdna)
			{
				Type = XChar(1, 70)
			},
			new MetaData(ApplicationIdentifier.Internal)
			{
				DigitIds = IdRange(91, 99),
				Type = XChar(1, 90)
			},
			new MetaData(ApplicationIdentifier.ExpiryDate)
			{
				DeprecatedAlias = "exp",
				Type = Digit(6)
			},
			new MetaData(ApplicationIdentifier.ExpiryTime)
			{
				DeprecatedAlias = "expt",
				Type = Digit(10)
			}
		];

		/// <summary>
		/// Definition record for one identifier; the constructor seeds DigitIds with the enum's own
		/// number, and the object initializers in Definitions replace it where one entry covers
		/// many codes.
		/// </summary>
		internal class MetaData : IMetaData
		{
			/// <summary>
			/// The default is overwritten by the constructor, and an init in an object initializer
			/// runs after the constructor, so explicit lists win.
			/// </summary>
			public ushort[] DigitIds { get; init; } = [];
			/// <summary>
			/// Every definition must set Type, because Validate, IsDigit and IsFixedLength
			/// dereference it.
			/// </summary>
			public TypeInfo Type { get; init; } = null!;

			internal MetaData(ApplicationIdentifier ai)
			{
				this.AI = ai;
				// E.g. an entry with no DigitIds initializer exposes one code, equal to its enum
				// value.
				DigitIds = [(ushort)ai];
			}

			internal MetaData(ApplicationIdentifier ai, TypeInfo type) : this(ai)
			{
				Type = type;
			}

			public ApplicationIdentifier AI { get; private init; }

			/// <summary>
			/// Enum member name; it is also what ToString returns.
			/// </summary>
			public string Name => AI.ToString();

			public string? DeprecatedAlias { get; init; }

			/// <summary>
			/// Computed on each access: each code is formatted with ToIdString, and the alias is
			/// appended last. NetWeightVmti yields 24 codes, while the Gtin entry yields its code
			/// followed by "gtin". The AI fallback applies only if DigitIds is set to an empty
			/// array.
			/// </summary>
			public IEnumerable<string> Identifiers
			{
				get
				{
					IEnumerable<string> shortIds = DigitIds.Any()
						? DigitIds.Select(id => ((ApplicationIdentifier)id).ToIdString())
						: [AI.ToIdString()];

					return DeprecatedAlias is null
						? shortIds
						: shortIds.Append(DeprecatedAlias);
				}
			}

			/// <summary>
			/// Digit-only only when the class is Digit, so DigitThenXChar entries such as Gdti
			/// report false even though they start with digits.
			/// </summary>
			public bool IsDigit => Type.Class == CharClass.Digit;
			/// <summary>
			/// The Gtin special case makes the Or type with 8 to 14 lengths count as fixed; every
			/// other entry needs equal bounds.
			/// </summary>
			public bool IsFixedLength => Type.MinLength == Type.MaxLength
										|| AI == ApplicationIdentifier.Gtin; // GTIN can hold different lengths (8/12/13/14), but treat as const length

			/// <summary>
			/// Returns null for every definition; the null-forgiving operator silences the
			/// non-nullable declaration.
			/// </summary>
			public string Description => null!;

			/// <summary>
			/// Set only on TpxCode and UicExt in this table; it is internal, so it is not part of
			/// IMetaData.
			/// </summary>
			internal bool ReservedAlias { get; init; }

			public override string ToString() => Name;
			/// <summary>
			/// The result depends entirely on the options flags, as the validators in InClass,
			/// DigitThenXChar and Or show.
			/// </summary>
			public bool Validate(string value, ParseOptions options = default) => Type.Validator(value, options);
		}

		/// <summary>
		/// Describes the type information of a value.
		/// </summary>
		/// <param name="Class">The character class.</param>
		/// <param name="MinLength">The minimum length.</param>
		/// <param name="MaxLength">The maximum length.</param>
		/// <param name="Validator">
		/// Function that validates a value against the type.
		/// </param>
		/// <param name="CheckDigit">
		/// Position of the check digit, or null if none.
		/// </param>
		/// <param name="Regex">
		/// Regex pattern the value is checked against, if any.
		/// </param>
		public record TypeInfo(
			CharClass Class,
			int MinLength,
			int MaxLength,
			Func<string, ParseOptions, bool> Validator,
			int? CheckDigit = default,
			string? Regex = null);

		/// <summary>
		/// Shape of one parsed element: the identifier text as read, the resolved enum, its
		/// definition, the value and its position.
		/// </summary>
		public interface IValue
		{
			string ParsedId { get; }
			ApplicationIdentifier AI { get; }
			IMetaData MetaData { get; }
			string Value { get; }
			int Position { get; }
		}

		/// <summary>
		/// This type describes the meta data in the definitions.
		/// </summary>
		public interface IMetaData
		{
			/// <summary>
			/// The enum identifier of the Application Identifier
			/// </summary>
			ApplicationIdentifier AI { get; }

			/// <summary>
			/// Name
			/// </summary>
			string Name { get; }

			/// <summary>
			/// Description
			/// </summary>
			string? Description { get; }

			/// <summary>
			/// 2-4 digit prefix(es). Usually the first one is used.
			/// An AI can have multiple names.
			/// </summary>
			IEnumerable<string> Identifiers { get; }
			/// <summary>
			/// Init-only, so a definition's type is fixed once its initializer has run.
			/// </summary>
			TypeInfo Type { get; init; }
			/// <summary>
			/// Implementations pass the value and options to the TypeInfo validator.
			/// </summary>
			bool Validate(string value, ParseOptions options = default);

			/// <summary>
			/// True if the  value contains only digits.
			/// This is primarily used with AIs and without brackets; it
			/// is otherwise a sufficient but not a necessary criteria for a position
			/// to be a valid beginning of an AI value.
			/// </summary>
			bool IsDigit { get; }

			/// <summary>
			/// True if the value has a fixed length.
			/// Used internally by the parser to optimize handling of elements with no
			/// length or separator character. Having this return true is thus a
			/// necessary but not a sufficient condition for a value to be treated as
			/// having no length and separator character.
			/// </summary>
			bool IsFixedLength { get; }

			/// <summary>
			/// Human readable alias of the AI.
			/// </summary>
			string? DeprecatedAlias { get; init; }
		}
	}
}
