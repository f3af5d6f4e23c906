/*
 * Holds the base address of each back-end service for one server environment and builds request
 * URLs from them. The four-argument constructor derives every base from a token-only root and a
 * certificate root. The parameterless one starts the bases empty so an object initializer can set
 * them one by one, which is how the server list loader uses it. BuildUrl joins the base that
 * GetBaseAddress picks, a method name and an optional query string.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evribex.Mobile.Communication {
	public class KnownUrls {
		/// <summary>
		/// Backing field for BaseTokenService; null means the value has been neither assigned nor
		/// derived, and the getter fills it on first read.
		/// </summary>
		private string baseTokenService;
		private string baseTokenServiceWithCertificate;

		/// <summary>
		/// Trailing slashes are trimmed from the token-only root only, so a root ending in "/"
		/// still gives ".../Tracking/v1/" without a doubled slash; the certificate root is used
		/// exactly as given.
		/// </summary>
		public KnownUrls(char env, string tokenOnlyBaseUrl, string certificateBaseUrl, string description) {
			this.Id = env.ToString();
			tokenOnlyBaseUrl = tokenOnlyBaseUrl.TrimEnd('/');
			this.Description = description;
			this.BaseCertificateUrl = certificateBaseUrl + "/Certificate/";
			this.BaseServiceSecureUrl = tokenOnlyBaseUrl + "/Device/";
			this.BaseDeviceTransmissionServices = tokenOnlyBaseUrl + "/DeviceTransmission/v1/";
			this.BaseExternalSystemServices = tokenOnlyBaseUrl + "/Transactional/v1/";
			this.BaseTokenService = tokenOnlyBaseUrl + "/AccessToken/v1/";
			this.BaseTokenServiceWithCertificate = certificateBaseUrl + "/AccessToken/v1/";
			this.BaseBasicStockControl = tokenOnlyBaseUrl + "/BasicStockControl/v1/";
			this.BaseNotification = tokenOnlyBaseUrl + "/Live/";
			this.BaseTrackingService = tokenOnlyBaseUrl + "/Tracking/v1/";
			this.BaseAuditService = tokenOnlyBaseUrl + "/Audit/devicedump/";
			this.BaseAggregationService = tokenOnlyBaseUrl + "/Aggregation/v1/";
		}

		/// <summary>
		/// The two token bases are left null rather than empty, so their getters derive them from
		/// BaseCertificateUrl.
		/// </summary>
		public KnownUrls() {
			this.BaseAuditService = this.BaseAggregationService = this.BaseTrackingService = this.BaseExternalSystemServices = this.BaseBasicStockControl = this.BaseNotification = this.BaseDeviceTransmissionServices = this.BaseServiceSecureUrl = this.BaseCertificateUrl = this.Description = this.Id = string.Empty;
		}



		public string Id { get; set; }

		public string Description { get; set; }

		public string BaseCertificateUrl { get; set; }

		public string BaseServiceSecureUrl { get; set; }

		public string BaseDeviceTransmissionServices { get; set; }

		public string BaseExternalSystemServices { get; set; }

		public string BaseBasicStockControl { get; set; }

		public string BaseNotification { get; set; }

		public string BaseTrackingService { get; set; }

		public string BaseAuditService { get; set; }

		public string BaseAggregationService { get; set; }

		/// <summary>
		/// When unset, the getter keeps the scheme, host and port of BaseCertificateUrl and
		/// replaces its whole path, so ".../Certificate/" becomes ".../AccessToken/v1/" on the same
		/// host. The result is cached, so later changes to BaseCertificateUrl are not seen.
		/// </summary>
		public string BaseTokenService {
			get => this.baseTokenService ?? (this.baseTokenService = new UriBuilder(this.BaseCertificateUrl) { Path = "/AccessToken/v1/" }.Uri.ToString());
			set => this.baseTokenService = value;
		}

		/// <summary>
		/// Uses the same derivation and caching as BaseTokenService, so the two addresses are equal
		/// unless one is assigned.
		/// </summary>
		public string BaseTokenServiceWithCertificate {
			get => this.baseTokenServiceWithCertificate ?? (this.baseTokenServiceWithCertificate = new UriBuilder(this.BaseCertificateUrl) { Path = "/AccessToken/v1/" }.Uri.ToString());
			set => this.baseTokenServiceWithCertificate = value;
		}

		/// <summary>
		/// methodName is appended directly, so the separating slash must come from the base. For
		/// example, Tracking with "Items" and parameters {page: 2} gives BaseTrackingService +
		/// "Items?page=2".
		/// </summary>
		public string BuildUrl(ServiceTypes type, string methodName, DateTimeOffset? lastSyncDate = null, IDictionary<string, object> parameters = null) {
			var paramValues = string.Empty;
			// The sync date goes into the caller's dictionary under lastSyncDate, overwriting any
			// such entry, or into a new sorted dictionary when none was passed.
			if (lastSyncDate != null) {
				if (parameters == null) {
					parameters = new SortedDictionary<string, object>();
				}
				parameters["lastSyncDate"] = lastSyncDate.ToGetParameterValue();
			}

			// Strings pass through, DateTimeOffset values use ToGetParameterValue, null becomes an
			// empty value and any other value uses ToString; pairs are joined in the dictionary's
			// order.
			if (parameters != null && parameters.Any()) {
				paramValues = string.Join(
					"&",
					parameters
						.Select(
							p => new {
								p,
								v = p.Value is string s
									? s
									: p.Value is DateTimeOffset dateTimeOffset
										? dateTimeOffset.ToGetParameterValue()
										: p.Value != null ? p.Value.ToString() : string.Empty
							})
						.Select(c => c.p.Key + "=" + c.v));
			}

			// The "?" is added only when at least one parameter was present.
			return this.GetBaseAddress(type) + methodName + (string.IsNullOrEmpty(paramValues) ? string.Empty : "?") + paramValues;
		}

		/// <summary>
		/// Any type without a case throws ArgumentException.
		/// </summary>
		private string GetBaseAddress(ServiceTypes type) {
			switch (type) {
				case ServiceTypes.Certificate:
					return this.BaseCertificateUrl;
				case ServiceTypes.DeviceService:
					return this.BaseServiceSecureUrl;
				case ServiceTypes.DeviceTransmission:
					return this.BaseDeviceTransmissionServices;
				case ServiceTypes.ExternalSystem:
					return this.BaseExternalSystemServices;
				case ServiceTypes.TokenOnlyAuthentication:
					return this.BaseTokenService;
				case ServiceTypes.CertificateAuthentication:
					return this.BaseTokenServiceWithCertificate;
				case ServiceTypes.BasicStockControl:
					return this.BaseBasicStockControl;
				case ServiceTypes.Tracking:
					return this.BaseTrackingService;
				case ServiceTypes.Audit:
					return this.BaseAuditService;
				case ServiceTypes.Aggregation:
					return this.BaseAggregationService;
				default:
					throw new ArgumentException(string.Format("ServiceType {0} has no know base address", type), "type");
			}
		}
	}
}
