/*
 * Checks app services against the fresh per-test data folder from AppDataTest. The embedded
 * operation template for each listed scan mode must parse as version "1.1" with renderable inputs.
 * A saved setting must be visible to a new settings manager. Date and time input view models must
 * parse and validate string values. The shared session manager must fire expiry only after its
 * duration, and every string resource must have non-blank text.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Evribex.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Application;
using Xunit;

namespace Evribex.Tests.Mobile
{
    /// <summary>
    /// Inheriting AppDataTest gives each test an empty app-data folder behind Storage.
    /// </summary>
    public class AppServicesTests : AppDataTest
    {
        [Theory]
        [InlineData(Evribex.Tracking.Logistic.Mobile.Enums.ScanModes.CreateMasterCase)]
        [InlineData(Evribex.Tracking.Logistic.Mobile.Enums.ScanModes.CloneMasterCase)]
        [InlineData(Evribex.Tracking.Logistic.Mobile.Enums.ScanModes.CreateCarton)]
        [InlineData(Evribex.Tracking.Logistic.Mobile.Enums.ScanModes.CreateAggregationContainer)]
        [InlineData(Evribex.Tracking.Logistic.Mobile.Enums.ScanModes.EditDispatch)]
        [InlineData(Evribex.Tracking.Logistic.Mobile.Enums.ScanModes.ProductSelection)]
        [InlineData(Evribex.Tracking.Logistic.Mobile.Enums.ScanModes.ProductSelectionOptional)]
        public void EachEmbeddedOperationTemplateLoadsWithItsFields(Evribex.Tracking.Logistic.Mobile.Enums.ScanModes mode)
        {
            // The embedded template is returned as JSON and parsed by RootObject, so a template
            // that fails to parse fails only its own scan mode's case.
            var template = RootObject.GetInputsFromJsonPayload(Evribex.Tracking.Logistic.Mobile.Helpers.DynamicPropertyOperationManager.LoadTemplateFromResource(mode));
            Assert.Equal("1.1", template.Configuration.Version);
            Assert.NotEmpty(template.GetRenderableInputs());
        }

        [Fact]
        public void ASavedSettingIsReadBackAfterARestart()
        {
            var settings = new AppSettingsManager(Storage);
            settings.AddOrUpdateSetting("ScannerDecoder", "Urovo");
            settings.SaveSettings();

            // A new manager over the same Storage stands in for a restart: it can only see the
            // value that SaveSettings persisted.
            Assert.Equal("Urovo", new AppSettingsManager(Storage).Value("ScannerDecoder"));
            // "CommSettingsIdentifier" is never set in this test, so the call is expected to
            // return the supplied "J".
            Assert.Equal("J", new AppSettingsManager(Storage).Value("CommSettingsIdentifier", "J", true));
        }

        [Fact]
        public void DateAndTimeFieldsKeepAndValidateTheValueSetOnThem()
        {
            var date = new InputDateViewModel { Mandatory = true };
            // Values are set as strings. A mandatory field holding a parseable value must report
            // Valid after validation.
            date.SetValue("2024-03-05");
            date.ApplyValidation(false);
            Assert.Equal(new System.DateTime(2024, 3, 5), date.SelectedDate);
            Assert.Equal(EnumValidationStatus.Valid, date.IsValid);

            var time = new InputTimeViewModel { Mandatory = true };
            time.SetValue("09:15:00");
            time.ApplyValidation(false);
            Assert.Equal(new System.TimeSpan(9, 15, 0), time.SelectedTime);
            Assert.Equal(EnumValidationStatus.Valid, time.IsValid);

            var picked = new System.DateTimeOffset(2024, 3, 5, 9, 15, 0, System.TimeSpan.Zero);
            Assert.Equal(picked, new InputDateTimeViewModel { SelectedDate = picked }.SelectedDate);
        }

        [Fact]
        public async Task TheSessionExpiresAfterTheInactivityTimeAndNotBefore()
        {
            var expired = 0;
            // SessionManager.Instance is a shared singleton, so the handler and duration set here
            // stay on it. EndTrackSession at the end stops the tracking this test started.
            SessionManager.Instance.OnSessionExpired = (_, _) => expired++;
            SessionManager.Instance.SessionDuration = System.TimeSpan.FromMilliseconds(300);

            // With a 300 ms duration nothing may fire by 100 ms. By about 700 ms exactly one
            // expiry must have fired, so it does not repeat within that window.
            await Task.Delay(100);
            Assert.Equal(0, expired);
            await Task.Delay(600);
            Assert.Equal(1, expired);
            SessionManager.Instance.EndTrackSession();
        }

        [Fact]
        public void EveryResourceKeyHasAText()
        {
            // Static properties are read with a null target. Only string-typed resources are
            // checked, and the names of blank ones are collected so a failure lists them.
            var empty = typeof(Evribex.Tracking.Logistic.Mobile.Properties.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrWhiteSpace((string)p.GetValue(null)))
                .Select(p => p.Name).ToList();

            Assert.Empty(empty);
        }
    }
}
