/*
 * Two grids that host device-specific settings views. Each checks through DependencyService
 * whether a scanner or a camera manager resolves, then shows the given view, or a label saying
 * that no settings or no device is available.
 */
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public class CodeScanConfigView : Grid
    {
        /// <summary>
        /// Leaves the grid empty, and no service check happens.
        /// </summary>
        public CodeScanConfigView()
        {
            
        }
        
        public CodeScanConfigView(ContentView view)
        {
            if (DependencyService.Resolve<Mobile.IScanner>() != null)
            {
                if (view != null)
                {
                    Children.Add(view);
                    // Binding the child's IsEnabled to the grid's lets a caller enable or disable
                    // the hosted settings by toggling the grid.
                    view.SetBinding(IsEnabledProperty, new Binding { Source = this, Path = nameof(IsEnabled) });
                }
                else
                {
                    Children.Add(new Label() { Text = "No scanner-specific settings are available" });
                }
            }
            else
            {
                Children.Add(new Label() { Text = "No scanner is available" });
            }
        }
    }
    
    public class SnapshotConfigView : Grid
    {
        public SnapshotConfigView()
        {
            
        }
        
        /// <summary>
        /// Same logic as CodeScanConfigView, checking for a camera manager instead of a scanner.
        /// </summary>
        public SnapshotConfigView(ContentView view)
        {
            if (DependencyService.Resolve<Mobile.ICameraManager>() != null)
            {
                if (view != null)
                {
                    Children.Add(view);
                    view.SetBinding(IsEnabledProperty, new Binding { Source = this, Path = nameof(IsEnabled) });
                }
                else
                {
                    Children.Add(new Label() { Text = "No camera-specific settings are available" });
                }
            }
            else
            {
                Children.Add(new Label() { Text = "No camera is available" });
            }
        }
    }
}
