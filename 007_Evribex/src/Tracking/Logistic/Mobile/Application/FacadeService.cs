/*
 * Wraps the mobile app's server calls: each public method builds an endpoint URL for one service
 * type from the cached KnownUrls, then sends a GET or POST through a REST client taken from the
 * factory. Enrollment and token refresh use the anonymous client, SwitchDeviceAuth uses the
 * certificate client, and the remaining calls use the authenticated client. The URL set is read in
 * the constructor and again only in RefreshKnownUrls, so changed settings take effect after that
 * call. Token replies arrive as a raw JSON element and are copied into a TokenResponse by
 * reflection. Some calls pass a shared Newtonsoft serializer with a legacy contract resolver.
 */
using Evribex.Mobile.Communication;
using Evribex.Tracking.Contract.Event;
using Evribex.Tracking.Logistic.Behaviors.Json;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Transmissions;
using Evribex.Tracking.Logistic.Transmissions.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Messages;
using Evribex.Tracking.Repository.Transmission.Messages.Transactional;
using IdentityModel.Client;
using Device = Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Device;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;

namespace Evribex.Tracking.Logistic.Mobile.Application
{
    public class FacadeService : IFacadeService
    {
        /// <summary>
        /// Reads the known URLs right away, so an exception from GetKnownUrls surfaces here and no
        /// instance is created.
        /// </summary>
        public FacadeService(IAppSettingsManager appSettings, RestClientFactory clientFactory)
        {
            this.appSettings = appSettings;
            this.clientFactory = clientFactory;
            Urls = appSettings.GetKnownUrls();
        }

        /// <summary>
        /// Replaces the whole cached URL set; requests already built keep the URL they were given.
        /// </summary>
        public void RefreshKnownUrls()
        {
            Urls = appSettings.GetKnownUrls();
        }

        private KnownUrls Urls { get; set; }
        /// <summary>
        /// These three properties read the factory on every access, so each request uses whatever
        /// client the factory holds at that moment rather than one captured at construction.
        /// </summary>
        private IRestClient Authenticated { get { return clientFactory.Authenticated; } }
        private IRestClient Anonymous { get { return clientFactory.Anonymous; } }
        private ISecureRestClient Certified { get { return clientFactory.Certified; } }

        /// <summary>
        /// The reply is requested as object and handed to GetToken, which casts it to
        /// System.Text.Json.JsonElement; any other runtime type makes that cast throw instead of
        /// returning a token.
        /// </summary>
        public async Task<TokenResponse> Enroll(string activationCode)
        {
            var url = Urls.BuildUrl(ServiceTypes.Idp, "Enroll");
            dynamic json = await Anonymous.PostJsonAsync<object>(url, activationCode, null, true);
            return GetToken(json);
        }

        /// <summary>
        /// Same flow as Enroll: the refresh token string itself is posted as the JSON body on the
        /// anonymous client.
        /// </summary>
        public async Task<TokenResponse> Refresh(string refreshToken)
        {
            var url = Urls.BuildUrl(ServiceTypes.Idp, "Refresh");
            dynamic json = await Anonymous.PostJsonAsync<object>(url, refreshToken, null, true);
            return GetToken(json);
        }

        /// <summary>
        /// Stores the raw JSON element in TokenResponse's Json property through reflection rather
        /// than through a constructor or public setter; if that property were renamed, GetProperty
        /// would return null and SetValue would throw a NullReferenceException.
        /// </summary>
        private static TokenResponse GetToken(dynamic d)
        {
            var tokenResponse = new TokenResponse();
            var jsonProp = tokenResponse.GetType().GetProperty("Json");
            // ReSharper disable once UsePatternMatching
            var jsonElement = (System.Text.Json.JsonElement)d;
            jsonProp.SetValue(tokenResponse, jsonElement);
            return tokenResponse;

        }

        /// <summary>
        /// Without certificate credentials no request is made and both tuple members are null, so
        /// callers must check before using either; on success the same certified client is returned
        /// so the caller can keep working in certificate mode.
        /// </summary>
        public async Task<(TokenResponse TokenResponse, ISecureRestClient ClientInCertificateMode)> SwitchDeviceAuth()
        {
            if (!Certified.HasCredentials)
            {
                return (null, null);
            }
            var url = Urls.BuildUrl(ServiceTypes.Iam, "SwitchMobileAuth");
            dynamic json = await Certified.GetJsonAsync<object>(url, null, true);
            TokenResponse tokenResponse = GetToken(json);
            return (tokenResponse, Certified);
        }

        public async Task<List<HUser>> GetTrackingLocationUsers(DateTimeOffset? lastSyncDate)
        {
            var url = Urls.BuildUrl(ServiceTypes.Messages, "GetTrackingLocationUsers", lastSyncDate);
            // A null reply becomes an empty list, so callers never receive null from this method.
            return await Authenticated.GetJsonAsync<List<HUser>>(url) ?? new List<HUser>();
        }

        public async Task<List<HUser>> GetTrackingLocationRevokedUsers(DateTimeOffset? lastSyncDate)
        {
            try
            {
                // With no previous sync date no request is sent and an empty list is returned.
                if (!lastSyncDate.HasValue)
                {
                    return new List<HUser>();
                }

                var url = Urls.BuildUrl(ServiceTypes.Messages, "GetTrackingLocationRevokedUsers", lastSyncDate);
                return await Authenticated.GetJsonAsync<List<HUser>>(url) ?? new List<HUser>();
            }
            catch (HttpRequestException ex) when (string.Compare(ex.Message,
                                                      "NotFound response from server",
                                                      StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                // A not-found reply is logged at error level but treated as "no revoked users", so
                // the sync continues with an empty list.
                Log.Error(ex,
                    "[HttpService] GetTrackingLocationRevokedUsers NotFound response from server. Returning an empty list of revoked users, Ok.");
                return new List<HUser>();
            }
        }

        public Task<List<string>> GenerateSerialNumbers(string productCode, string unitType, int nbCodes)
        {
            // The three values go into the query parameters, with nbCodes passed as an int.
            var path = Urls.BuildUrl(ServiceTypes.Messages, "GenerateSerialNumbers", null,
                new Dictionary<string, object>()
                {
                    { "productCode", productCode },
                    { "unitType", unitType },
                    { "nbCodes", nbCodes }
                });

            return Authenticated.GetJsonAsync<List<string>>(path, null, false);
        }


        public Task<ProductMessageV2WithMapping> ResolveProductV2(string productCode)
        {
            var path = Urls.BuildUrl(ServiceTypes.Messages, "ResolveProductV2", null,
                new Dictionary<string, object>()
                {
                    { "productCode", productCode }
                });

            return Authenticated.GetJsonAsync<ProductMessageV2WithMapping>(path, null, false);
        }

        /// <summary>
        /// The whole SKU array is posted as the JSON body, with legacySerializer in the slot that
        /// Enroll leaves null.
        /// </summary>
        public Task<ProductMessageV2WithMapping> ResolveProductBySkuV2(string[] productCode)

        {
            var path = Urls.BuildUrl(ServiceTypes.Messages, "ResolveProductBySkuV2", null);
            return Authenticated.PostJsonAsync<ProductMessageV2WithMapping>(path, productCode, legacySerializer);
        }


        public Task<HSomeAggregatons> GetSomeAggregations(DateTimeOffset? since, bool firstSync, long? lastEventId)
        {
            // A SortedDictionary enumerates its keys in sorted order, here firstSync, lastEventId,
            // since, whatever order they are written in; since and lastEventId may be null and are
            // passed as they are.
            var url = Urls.BuildUrl(ServiceTypes.Messages, "GetSomeAggregations", null,
                new SortedDictionary<string, object>
                {
                    { "since", since },
                    { "firstSync", firstSync },
                    { "lastEventId", lastEventId }
                });
            return Authenticated.GetJsonAsync<HSomeAggregatons>(url, null, true);
        }

        /// <summary>
        /// Configuration, code formats and device products below are all incremental reads keyed
        /// only by the last sync date.
        /// </summary>
        public Task<Device> GetDeviceConfiguration(DateTimeOffset? lastSyncDate)
        {
            var url = Urls.BuildUrl(ServiceTypes.Messages, "GetConfig", lastSyncDate);
            return Authenticated.GetJsonAsync<Device>(url);
        }

        public Task<List<HCodeFormat>> GetCodeFormats(DateTimeOffset? lastSyncDate)
        {
            var url = Urls.BuildUrl(ServiceTypes.Messages, "GetCodeFormats", lastSyncDate);
            return Authenticated.GetJsonAsync<List<HCodeFormat>>(url);
        }

        public Task<ProductMessageV2WithMapping> GetDeviceProducts(DateTimeOffset? lastSyncDate)
        {
            var url = Urls.BuildUrl(ServiceTypes.Messages, "GetDeviceProductsV2", lastSyncDate);
            return Authenticated.GetJsonAsync<ProductMessageV2WithMapping>(url);
        }

        public Task<MobileBusinessEntityMessage> GetDeviceBusinessEntities(DateTimeOffset? lastSyncDate,
                                                                           string lastTagList)
        {
            // lastTagList goes into the query next to the last sync date, and the reply is read
            // with the legacy serializer.
            var path = Urls.BuildUrl(ServiceTypes.Messages, "GetBusinessEntitiesWithTags", lastSyncDate,
                new SortedDictionary<string, object>()
                {
                    { "lastTagList", lastTagList }
                });

            return Authenticated.GetJsonAsync<MobileBusinessEntityMessage>(path, legacySerializer);
        }

        public Task<List<HBusinessEntityToBusinessEntity>> GetBusinessEntityLinks()
        {
            var path = Urls.BuildUrl(ServiceTypes.Messages, "GetBusinessEntityLinks");
            return Authenticated.GetJsonAsync<List<HBusinessEntityToBusinessEntity>>(path, legacySerializer);
        }

        public Task<TypeDescriptorMessageV2> GetDeviceDescriptorTypesV2(DateTimeOffset? lastItemTypeSyncDate,
                                                                        DateTimeOffset? lastEventTypeSyncDate)
        {
            // Unlike the other calls, null dates are left out of the query entirely rather than
            // passed as null values.
            var path = Urls.BuildUrl(ServiceTypes.Messages, "GetDeviceTypeDescriptorsV2", null, parameters:
                BuildParameters());
            return Authenticated.GetJsonAsync<TypeDescriptorMessageV2>(path);

            // Adds each date only when it has a value, formatted with ToGetParameterValue; for
            // example, with only lastEventTypeSyncDate set the dictionary holds that single key,
            // and with both null it is empty.
            IDictionary<string, object> BuildParameters()
            {
                var dic = new SortedDictionary<string, object>();
                if (lastItemTypeSyncDate.HasValue)
                {
                    dic["lastItemTypeSyncDate"] = lastItemTypeSyncDate.ToGetParameterValue();
                }

                if (lastEventTypeSyncDate.HasValue)
                {
                    dic["lastEventTypeSyncDate"] = lastEventTypeSyncDate.ToGetParameterValue();
                }

                return dic;
            }
        }

        public Task<LabelPrinting> GetSsccCodes(int numberOfCodes)
        {
            // The count is sent under the query key numberCodes, not under the parameter's own
            // name.
            var path = Urls.BuildUrl(ServiceTypes.Messages, "GetSsccCodesV2", null, parameters:
                new SortedDictionary<string, object>()
                {
                    {
                        "numberCodes",
                        numberOfCodes
                    }
                });
            return Authenticated.GetJsonAsync<LabelPrinting>(path);
        }

        public Task DeactivateDevice()
        {
            var path = Urls.BuildUrl(ServiceTypes.Messages, "DeactivateDevice");
            // Posts with no body; the reply is typed as object and never looked at by this method.
            return Authenticated.PostJsonAsync<object>(path);
        }

        public Task StoreDeviceProperties(IDeviceInfo thisDevice, string databaseSize, string totalProducts,
                                         string mobileAppVersion, string lastDbCleanUpResult)
        {
            // Builds eight name/value pairs; nameof on the OSVersion methods yields the keys
            // "OSVersion" and "OSVersionDetails". The four device methods run here, before any
            // request is made, so an exception from one of them stops the call.
            var prms = new[]
            {
                new StoreDevicePropertyParameter(nameof(thisDevice.OSVersion), thisDevice.OSVersion()),
                new StoreDevicePropertyParameter(nameof(thisDevice.OSVersionDetails), thisDevice.OSVersionDetails()),
                new StoreDevicePropertyParameter("DeviceId", thisDevice.GetDeviceId()),
                new StoreDevicePropertyParameter("DeviceType", thisDevice.GetDeviceType()),
                new StoreDevicePropertyParameter("DatabaseSizeMb", databaseSize),
                new StoreDevicePropertyParameter("TotalProducts", totalProducts),
                new StoreDevicePropertyParameter("BriveriaMobileVersion", mobileAppVersion),
                new StoreDevicePropertyParameter("LastDbCleanUpResult", lastDbCleanUpResult ?? "")
            };

            var path = Urls.BuildUrl(ServiceTypes.Messages, "StoreDeviceProperties");

            return Authenticated.PostJsonAsync<object>(path, prms);
        }

        public Task<HSomePreparationEvents> GetSomePreparationEvents2(DateTimeOffset? since, int? skip)
        {
            // since and skip page through preparation events and may be null; the reply is read
            // with the legacy serializer.
            var url = Urls.BuildUrl(ServiceTypes.Messages, "GetSomePreparationEvents2", null,
                new SortedDictionary<string, object>
                {
                    { "since", since },
                    { "skip", skip }
                });

            return Authenticated.GetJsonAsync<HSomePreparationEvents>(url, legacySerializer);
        }

        /// <summary>
        /// Returns the client's task directly, so an exception thrown while building the URL
        /// surfaces at call time, whereas in the async methods below it surfaces inside the
        /// returned task.
        /// </summary>
        public Task<Response> SendStoreEvent(ObjectEvent msg)
        {
            var path = Urls.BuildUrl(ServiceTypes.Transmission, "StoreEvent");
            return Authenticated.PostJsonAsync<Response>(path, msg);
        }


        public Task<Response> SendStoreGenericEvent(StoreGenericEventRequest msg, string trackingLocationCode)
        {
            // The tracking location code is inserted into the path as given; for example, code ABC
            // gives tl/ABC/event/generic under the Events service.
            var path = Urls.BuildUrl(ServiceTypes.Events,
                $"tl/{trackingLocationCode}/event/generic");
            return Authenticated.PostJsonAsync<Response>(path, msg);
        }


        public Task<Response> SendRecallEvent(string transmissionId)
        {
            var path = Urls.BuildUrl(ServiceTypes.Transmission, "RecallEvent");
            // The transmission id string itself is posted as the JSON body.
            return Authenticated.PostJsonAsync<Response>(path, transmissionId);
        }

        public async Task<List<MessageTransmissionStatus>> GetMessagesTransmissionStatusAsync(TransmissionStatusRequest request)
        {
            var path = Urls.BuildUrl(ServiceTypes.Transmission, "GetMessagesTransmissionsStatus");
            // The request object is posted and the status list is read from the reply; the await
            // adds no steps after the call.
            return await Authenticated.PostJsonAsync<List<MessageTransmissionStatus>>(path, request);
        }

        public async Task<HMobileTransmissionDetail> GetEventTransmissionDetails(string eventUid, int transmissionTargetTypeId)
        {
            // eventUid and the target type id become query parameters for the Transmission
            // service.
            var path = Urls.BuildUrl(ServiceTypes.Transmission, "GetEventTransmissionDetails", null,
                new SortedDictionary<string, object>
                {
                    { "eventUid", eventUid },
                    { "transmissionTargetTypeId", transmissionTargetTypeId }
                });
            return await Authenticated.GetJsonAsync<HMobileTransmissionDetail>(path, null, true);
        }


        public Task<Response> SendStoreAggregation(AggregationEvent msg)
        {
            var path = Urls.BuildUrl(ServiceTypes.Transmission, "StoreAggregation");
            return Authenticated.PostJsonAsync<Response>(path, msg);
        }

        public Task<Response> SendStoreNotification(StoreNotification notificationPayload)
        {
            var path = Urls.BuildUrl(ServiceTypes.Transmission, "StoreNotification");
            return Authenticated.PostJsonAsync<Response>(path, notificationPayload);
        }

        public Task<Response> SendStoreDeliveryNoteDocument(DeliveryNote deliveryNote)
        {
            // Delivery notes, invoices and payment receipts use the TransmissionTransactional
            // service type, not Transmission.
            var path = Urls.BuildUrl(ServiceTypes.TransmissionTransactional, "StoreDeliveryNote");
            return Authenticated.PostJsonAsync<Response>(path, deliveryNote);
        }



        public Task<Response> SendStoreInvoiceDocument(Invoice invoiceContainer)
        {
            var path = Urls.BuildUrl(ServiceTypes.TransmissionTransactional, "StoreInvoice");
            return Authenticated.PostJsonAsync<Response>(path, invoiceContainer);
        }

        public Task<Response> SendStorePaymentReceiptDocument(PaymentReceipt paymentReceiptContainer)
        {
            var path = Urls.BuildUrl(ServiceTypes.TransmissionTransactional, "StorePaymentReceipt");
            return Authenticated.PostJsonAsync<Response>(path, paymentReceiptContainer);
        }

        public Task<HSomeStockMovements> GetLatestStockMovements(DateTimeOffset? since, int? skip)
        {
            // Stock movements come from the ReportingTransactional service, paged by since and
            // skip, both possibly null.
            var url = Urls.BuildUrl(ServiceTypes.ReportingTransactional, "Movements", null,
                new SortedDictionary<string, object>()
                {
                    { "since", since },
                    { "skip", skip }
                });
            return Authenticated.GetJsonAsync<HSomeStockMovements>(url, null, true);
        }

        public Task<HDispatchInfo> GetDispatchInformation(string deliveryNoteNumber)
        {
            // The delivery note number is the only query parameter.
            var url = Urls.BuildUrl(ServiceTypes.Messages, "GetDispatchInformation", null,
                new SortedDictionary<string, object>()
                {
                    { "deliveryNoteNumber", deliveryNoteNumber }
                });
            return Authenticated.GetJsonAsync<HDispatchInfo>(url, null, true);
        }

        public Task<AggregationContentResponse> ResolveSscc(string sscc)
        {
            // The SSCC is wrapped in a request body as ItemCode and posted to the Aggregation
            // service's Content endpoint.
            var body = new AggregationContentRequest() { ItemCode = sscc };
            var url = Urls.BuildUrl(ServiceTypes.Aggregation, "Content");
            return Authenticated.PostJsonAsync<AggregationContentResponse>(url, body);
        }

        #region Fields
        /// <summary>
        /// A single static instance is shared by every FacadeService; MissingMemberHandling.Ignore
        /// makes JSON properties with no matching member get skipped instead of raising an error.
        /// </summary>
        private static readonly JsonSerializer legacySerializer = new JsonSerializer()
        {
            ContractResolver = new LegacyContractResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore
        };
        private readonly IAppSettingsManager appSettings;
        private readonly RestClientFactory clientFactory;
        /// <summary>
        /// Resolved once, when the class is first initialized; GetProperty finds public members
        /// only, so this holds null if TokenResponse has no public Json property.
        /// </summary>
        private static readonly PropertyInfo jsonProp = typeof(TokenResponse).GetProperty("Json");

        #endregion

    }
}
