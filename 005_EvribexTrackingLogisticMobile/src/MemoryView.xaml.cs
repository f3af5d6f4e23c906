/*
 * Shows the process's memory figures (maximum, total and free memory in kilobytes, plus handle and
 * thread counts) from the platform's IMemoryService, resolved through DependencyService. The
 * constructor and the click handler both call RefreshScreen, so the figures are read once on
 * creation and again on each click.
 */
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemoryView : ContentView
    {
        public MemoryView()
        {
            InitializeComponent();

            RefreshScreen();
        }

        protected void HandleClicked(object sender, System.EventArgs e)
        {            
            RefreshScreen();
        }

        public void RefreshScreen()
        {
            // A collection is forced first so the figures are read after unreachable objects are
            // reclaimed.
            System.GC.Collect();

            var memoryInfo = DependencyService.Resolve<IMemoryService>().GetMemoryInfo();

            // A null result fills every field with the same placeholder instead of leaving earlier
            // values.
            if (memoryInfo != null)
            {
                // The n0 format adds group separators and drops decimals from the converted value.
                MaxMemory.Text = $"{Conversion.BytesToKilobytes(memoryInfo.MaxMemory):n0}KB";
                TotalMemory.Text = $"{Conversion.BytesToKilobytes(memoryInfo.TotalMemory):n0}KB";
                FreeMemory.Text = $"{Conversion.BytesToKilobytes(memoryInfo.FreeMemory):n0}KB";
                HandleCount.Text = $"{memoryInfo.HandleCount}";
                ThreadCount.Text = $"{memoryInfo.ThreadCount}";
            }
            else
            {
                string NotAvailable = "<Not Available>";

                MaxMemory.Text = NotAvailable;
                TotalMemory.Text = NotAvailable;
                FreeMemory.Text = NotAvailable;
                HandleCount.Text = NotAvailable;
                ThreadCount.Text = NotAvailable;
            }
        }
    }
}
