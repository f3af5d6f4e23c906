/*
 * Holds the image settings for code scans, starting as a quarter-size, medium-quality JPEG.
 */
namespace Evribex.Tracking.Logistic.Mobile.Scanner.Cognex.Configuration
{
    public class CodeScanConfig
    {
        #region Properties

        public ImageSettings ImageSettings { get; set; }

        #endregion

        #region Constructors

        public CodeScanConfig()
        {
            // This initializer runs after the ImageSettings constructor, so its Medium quality
            // replaces that constructor's High default.
            ImageSettings = new ImageSettings()
            {
                Format = ImageFormat.Jpeg,
                Size = ImageSize.Quarter,
                Quality = ImageQuality.Medium
            };
        }

        #endregion
    }
}
