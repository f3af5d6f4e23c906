/*
 * Resolves the server environment settings from one shared list that is filled on the first
 * lookup. Entries read from ServerSetting_* app settings come first, followed by each built-in
 * environment whose Id no configured entry uses. Lookups match the Id case-insensitively and fall
 * back to the 'A' entry when nothing matches.
 */
using Evribex.Tracking.Logistic.Mobile.Application;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Evribex.Mobile.Communication {

	public static class KnownUrlsSettingsExtensions {

		/// <summary>
		/// Shared by all callers for the life of the process; nothing here clears it.
		/// </summary>
		private static readonly List<KnownUrls> ServersList = new List<KnownUrls>();

		private static KnownUrls GetACommServerSettings() {
			return new KnownUrls('A', "https://sync.local.example", "https://sync.local.example", "Localhost");
		}

		/// <summary>
		/// The seventh character of the token picks the environment, so a token "XXXXXXJ..." gives
		/// "J". A token shorter than seven characters makes Substring throw.
		/// </summary>
		public static KnownUrls GetKnownUrlsForToken(this IAppSettingsManager appSettings, string enrollmentToken) {
			if (string.IsNullOrEmpty(enrollmentToken)) {
				throw new Exception("Enrollment token was not supplied!");
			}

			var environmentSubstring = enrollmentToken.Substring(6, 1);
			var kUrls = appSettings.GetKnownUrls(environmentSubstring);
			return kUrls;
		}

		/// <summary>
		/// With no identifier, the CommSettingsIdentifier setting is used, and "J" is the default.
		/// </summary>
		public static KnownUrls GetKnownUrls(this IAppSettingsManager appSettings, string identifier = null) {
			if (identifier == null) {
				identifier = appSettings.Value("CommSettingsIdentifier", "J", true);
			}

			appSettings.ConfigureServerList();

			var serverSetting = ServersList.FirstOrDefault(x => x.Id.Trim().ToLower() == identifier.Trim().ToLower());

			if (serverSetting == null) {
				serverSetting = ServersList.FirstOrDefault(x => x.Id.Trim().ToLower() == "a")
								?? throw new Exception($"Can't find connection settings for the supplied key {identifier}!");
			}

			return serverSetting;
		}

		private static void ConfigureServerList(this IAppSettingsManager appSettings) {
			// A non-empty list means it has already been built, so the list is filled only once.
			if (ServersList.Any()) {
				return;
			}

			// These are the built-in environments keyed by Id, and GetACommServerSettings supplies
			// the 'A' fallback.
			var serversPool = new KnownUrls[] {
				GetACommServerSettings(),
				new KnownUrls('B', "https://sync-dev.tracksync.example","https://api-dev.tracksync.example:6206","TPD Dev Environment"),
				new KnownUrls('I', "https://sync-test.tracksync.example","https://api-test.tracksync.example:7206","TPD Test"),
				new KnownUrls('J', "https://sync.tracksync.example","https://api.tracksync.example:8206", "TPD PROD"),
                new KnownUrls('K', "https://sync-qas.tracksync.example", "https://api-qas.tracksync.example:7206", "Tobacco TPD QAS")
            }.ToDictionary(css => css.Id);

			// Each value is "certificate;device;transmission;external;description"; fewer than
			// five parts throws and the entry is logged and skipped. The token bases then derive
			// from the certificate URL, and the other services' bases from the device URL.
			var serverKeys = appSettings.AppSettingKeys.Where(k => k.StartsWith("ServerSetting_")).ToList();
			// The logger is resolved only when an entry fails to parse, and is then reused for
			// later failures.
			ILogger<KnownUrls> logger = null;
			foreach (var sKey in serverKeys) {
				try {
					var configParsed = appSettings.Value(sKey).Split(';');
					// Relative resolution drops the last path segment first: a device URL
					// ".../api/Device/" gives ".../api/Tracking/v1/", but ".../api/Device" without
					// a trailing slash gives ".../Tracking/v1/".
					ServersList.Add(new KnownUrls() {
						Id = sKey.Substring("ServerSetting_".Length),
						BaseCertificateUrl = configParsed[0],
						BaseServiceSecureUrl = configParsed[1],
						BaseDeviceTransmissionServices = configParsed[2],
						BaseExternalSystemServices = configParsed[3],
						Description = configParsed[4],
						BaseBasicStockControl = new Uri(new Uri(configParsed[1]), "../BasicStockControl/v1/").ToString(),
						BaseNotification = new Uri(new Uri(configParsed[1]), "../Live/").ToString(),
						BaseTrackingService = new Uri(new Uri(configParsed[1]), "../Tracking/v1/").ToString(),
						BaseAuditService = new Uri(new Uri(configParsed[1]), "../Audit/devicedump/").ToString(),
						BaseAggregationService = new Uri(new Uri(configParsed[1]), "../Aggregation/v1/").ToString(),
					});
				}
				catch (Exception e) {
					logger ??= DependencyService.Resolve<ILogger<KnownUrls>>();
					logger.LogError(e, "CommServerSettingsPool:ConfigureServerList", "Invalid server config");
				}
			}

			// The Id check here is case-sensitive. Configured entries still come first, so they
			// win the case-insensitive lookup.
			ServersList.AddRange(serversPool.Where(s => ServersList.All(cs => cs.Id != s.Key)).Select(s => s.Value).ToList());
		}
	}
}
