/*
 * Static lookup tables pair each value of the three image enums with a name equal to its
 * identifier, so text can be shown for any setting.
 */
namespace Evribex.Tracking.Logistic.Mobile.Scanner.Cognex.Configuration
{
    using System.Collections.Generic;

    public class ImageEnums
    {
        public static readonly Dictionary<ImageFormat, string> ImageFormatItems = new Dictionary<ImageFormat, string>()
        {
            { ImageFormat.Bitmap, "Bitmap" },
            { ImageFormat.Jpeg, "Jpeg" }
        };

        public static readonly Dictionary<ImageSize, string> ImageSizeItems = new Dictionary<ImageSize, string>()
        {
            { ImageSize.Full, "Full" },
            { ImageSize.Quarter, "Quarter" },
            { ImageSize.Sixteenth, "Sixteenth" },
            { ImageSize.Sixtyfourth, "Sixtyfourth" }
        };

        /// <summary>
        /// The keys are the enum members themselves, so the numbers 90, 50 and 10 behind them never
        /// appear here; a value cast from any other number is not a key and makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<ImageQuality, string> ImageQualityItems = new Dictionary<ImageQuality, string>()
        {
            { ImageQuality.High, "High" },
            { ImageQuality.Medium, "Medium" },
            { ImageQuality.Low, "Low" }
        };
    }
}
