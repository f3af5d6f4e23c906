/*
 * Holds the image settings for snapshots, starting as a quarter-size, medium-quality JPEG.
 */
namespace Evribex.Tracking.Logistic.Mobile.Scanner.Cognex.Configuration
{
    public class SnapshotConfig
    {
        #region Properties

        public ImageSettings ImageSettings { get; set; }

        #endregion

        #region Constructors

        public SnapshotConfig()
        {
            // Medium replaces the High quality set by the ImageSettings constructor, since the
            // initializer runs after it.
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
