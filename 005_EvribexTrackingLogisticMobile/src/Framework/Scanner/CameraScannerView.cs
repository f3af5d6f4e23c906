using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Framework.Scanner
{
    /// <summary>
    /// The area of the camera scanner page where the camera preview is drawn; the platform renderer puts its native
    /// layout (the one the camera engine draws into) in ScannerLayout.
    /// </summary>
    public class CameraScannerView : ContentView
    {
        public object ScannerLayout { get; set; }
    }
}
