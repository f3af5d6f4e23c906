/*
 * Walks the app's screens outside scanning, reached from the menu. These cover PIN login after
 * logout, settings kept across restarts, the event list with its filter and detail views,
 * synchronization status, the about screen, app links and unregistering. Each test starts from an
 * enrolled device through AppStartTest and checks the screen text that Device.Command returns.
 * Some tests restart the app and then read a setting or ApplicationContext directly.
 */
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Application;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Evribex.Tests.App
{
    /// <summary>
    /// PIN login, settings, the event list and the about screen, from the menu.
    /// </summary>
    public class ScreenTests : AppStartTest
    {
        /// <summary>
        /// Each PIN digit is a separate tap on the keypad button labelled with that digit.
        /// </summary>
        private void TypePin(string pin)
        {
            foreach (char digit in pin)
                Device.Command($"tap {digit}");
        }

        [Fact]
        public void LogoutAsksForAUsersPinAndOnlyTheRightPinLogsIn()
        {
            StartEnrolled();
            Assert.Contains("| Ana Lopez |", Device.Command("tap Logout"));
            Device.Command("tap Ana Lopez");

            // A wrong PIN leaves the login screen open. The right PIN then reaches the menu, which
            // shows the user.
            TypePin("1235");
            Assert.StartsWith("=== LogInOutView", Device.Screen());

            TypePin("1234");
            string menu = Device.Screen();
            Assert.StartsWith("=== MenuView", menu);
            Assert.Contains("Ana Lopez", menu);
        }

        [Fact]
        public void ASavedSettingIsInForceAfterARestart()
        {
            StartEnrolled();
            Assert.Contains("=== SettingsView", Device.Command("tap Settings"));
            Device.Command("tap Hide unit type");
            Assert.StartsWith("=== MenuView", Device.Command("tap CheckTick"));

            // After the restart, the check reads stored state: the saved setting value and the
            // static flag in ApplicationContext.
            Start();
            Assert.Equal("True", Device.Services.GetRequiredService<IAppSettingsManager>().Value("HideUnitTypeSetting"));
            Assert.True(ApplicationContext.HideUnitTypeIcon);
        }

        [Fact]
        public void TheEventListFiltersByTypeAndOpensAnEventsDetail()
        {
            StartEnrolled();
            // Two operations of different types make the filter visible: after filtering on
            // receipts, only DN-1 is listed.
            foreach (var (mode, document, code) in new[] { ("Scan in", "DN-1", "010950600013435221ABC123"), ("Disaggregate", "DS-1", "00106141411234567897") })
            {
                Device.Command($"tap {mode}");
                Device.Command($"type Document = {document}");
                Device.Command("tap Next");
                Device.Command($"scan {code}");
                Device.Command("tap CheckTick");
            }
            string list = Device.Command("tap Event list");
            Assert.Contains("- DN-1", list);
            Assert.Contains("- DS-1", list);

            Device.Command("tap fas-filter");
            Device.Command("tap far-circle | Event receipt");
            list = Device.Command("tap fas-check");
            Assert.Contains("- DN-1", list);
            Assert.DoesNotContain("- DS-1", list);

            string detail = Device.Command("tap DN-1");
            Assert.StartsWith("=== EventDetailView", detail);
            Assert.Contains("DN-1", detail);
        }

        [Fact]
        public void AGenericEventIsSentOnceAndTheEventListShowsItsTransmissionStatusAndResponse()
        {
            StartEnrolled();
            Device.Command("tap Scan generic");
            Device.Command("type Document = GEN-1");
            Device.Command("tap Next");
            Device.Command("scan 010950600013435221GENT01");
            Device.Command("scan 010950600013435221GENT02");
            Device.Command("tap CheckTick");
            // The two scanned items are sent as one Generic event. A second synchronization finds
            // nothing to send, and the code occurs once in what the server stored, so the event is
            // not sent twice.
            Assert.Contains("Summary tracking by event: Generic, 2, 1", Device.Command("tap Synchronization"));
            Device.Command("tap Cmd back to menu");
            Assert.Contains("Success nothing synchronized", Device.Command("tap Synchronization"));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(Stored(), "010950600013435221GENT01"));
            Device.Command("tap Cmd back to menu");

            Device.Command("tap Event list");
            // The sync view of the list must show the Generic line with the success status next to
            // its document number.
            Assert.Contains("- GEN-1 | ", Device.Command("tap fas-sync").Split('\n').Single(l => l.Contains("| Generic | Transmission status success |")));
            Device.Command("tap GEN-1");
            Assert.Contains("Received ", Device.Command("tap Transmission status success"));

            // The list left and opened again; the device then closes cleanly (each view model disposed once).
            Device.Command("back");
            Device.Command("back");
            Device.Command("back");
            // Reopening the list after leaving it must show the list screen again.
            Assert.StartsWith("=== EventListView", Device.Command("tap Event list"));
            Device.Command("back");
        }

        [Fact]
        public void TheAboutScreenShowsTheAppVersionAndTheDevice()
        {
            StartEnrolled();
            string about = Device.Command("tap About");
            // The about screen shows the version with its build number, and the device code.
            Assert.Contains("1.0.0 (1)", about);
            Assert.Contains("D001", about);
        }
    
        [Fact]
        public void AnAppLinkOpensItsOperationAndTheMenuSynchronizes()
        {
            StartEnrolled();
            string synchronized = Device.Command("tap Synchronization");
            Assert.StartsWith("=== SynchronizationResultView", synchronized);
            Assert.Contains("Success nothing synchronized", synchronized);
            Device.Command("tap Cmd back to menu");

            // An empty pl payload still opens the form of the operation named in op.
            string preparation = Device.Command("link inxtd://open?op=ScanIn&pl=");
            Assert.StartsWith("=== DynamicPropertiesView", preparation);
            Assert.Contains("Scan in", preparation);
        }

        [Fact]
        public void UnregisteringNeedsTheSettingsPassword()
        {
            StartEnrolled();
            Device.Command("tap Settings");
            Assert.Contains("*** Unregister device", Device.Command("tap Unregister device"));
            // A wrong password is refused with an error dialog. After a restart the device is
            // still enrolled and starts on the menu.
            Assert.Contains("*** Error title: Unregister device", Device.Command("answer not-the-password"));

            Start();
            Assert.StartsWith("=== MenuView", Device.Screen());
        }
    }
}
