/*
 * Keeps an image's format, size and quality as enums and exposes each one as a string XML
 * attribute for XmlSerializer. The string properties read and write the enum properties directly,
 * so serializing writes enum names and deserializing parses them back, while the enum properties
 * are marked to be skipped.
 */
namespace Evribex.Tracking.Logistic.Mobile.Scanner.Cognex.Configuration
{
    using System;
    using System.Xml.Serialization;

    public class ImageSettings
    {
        #region Properties

        [XmlAttribute("Format")]
        public string FormatString { get { return Format.ToString(); } set { Format = (ImageFormat)Enum.Parse(typeof(ImageFormat), value, true); } }

        [XmlAttribute("Size")]
        public string SizeString { get { return Size.ToString(); } set { Size = (ImageSize)Enum.Parse(typeof(ImageSize), value, true); } }

        [XmlAttribute("Quality")]
        public string QualityString { get { return Quality.ToString(); } set { Quality = (ImageQuality)Enum.Parse(typeof(ImageQuality), value, true); } }

        [XmlIgnore]
        public ImageFormat Format { get; set; }

        [XmlIgnore]
        public ImageSize Size { get; set; }

        [XmlIgnore]
        public ImageQuality Quality { get; set; }

        #endregion

        #region Constructor

        public ImageSettings(ImageFormat format, ImageSize size, ImageQuality quality)
        {
            Format = format;
            Size = size;
            Quality = quality;
        }

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create the object; both config classes
        /// replace its High quality with Medium.
        /// </summary>
        public ImageSettings()
        {
            Format = ImageFormat.Jpeg;
            Size = ImageSize.Quarter;
            Quality = ImageQuality.High;
        }

        #endregion
    }

    public enum ImageFormat
    {
        Bitmap,
        Jpeg
    }

    public enum ImageSize
    {
        Full,
        Quarter,
        Sixteenth,
        Sixtyfourth
    }

    public enum ImageQuality
    {
        High = 90,
        Medium = 50,
        Low = 10
    }
}
