using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Evribex.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Application;
using Xunit;

namespace Evribex.Tests.Mobile
{
    public class AppServicesTests : AppDataTest
    {
        [Fact]
        public void ASavedSettingIsReadBackAfterARestart()
        {
            var settings = new AppSettingsManager(Storage);
            settings.AddOrUpdateSetting("ScannerDecoder", "Urovo");
            settings.SaveSettings();

            Assert.Equal("Urovo", new AppSettingsManager(Storage).Value("ScannerDecoder"));
            Assert.Equal("J", new AppSettingsManager(Storage).Value("CommSettingsIdentifier", "J", true));
        }

        [Fact]
        public async Task TheSessionExpiresAfterTheInactivityTimeAndNotBefore()
        {
            var expired = 0;
            SessionManager.Instance.OnSessionExpired = (_, _) => expired++;
            SessionManager.Instance.SessionDuration = System.TimeSpan.FromMilliseconds(300);

            await Task.Delay(100);
            Assert.Equal(0, expired);
            await Task.Delay(600);
            Assert.Equal(1, expired);
            SessionManager.Instance.EndTrackSession();
        }

        [Fact]
        public void EveryResourceKeyHasAText()
        {
            var empty = typeof(Evribex.Tracking.Logistic.Mobile.Properties.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrWhiteSpace((string)p.GetValue(null)))
                .Select(p => p.Name).ToList();

            Assert.Empty(empty);
        }
    }
}
