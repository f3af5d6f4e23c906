/*
 * Declares the requests the mobile app sends to the server: device authentication, pulls of master
 * data and configuration, and pushes of events, aggregations and documents. The token calls return
 * IdentityModel TokenResponse values. Most pull calls take the date of the last synchronization.
 * Push calls return a transmission Response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evribex.Tracking.Contract.Event;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Transmissions;
using Evribex.Tracking.Logistic.Transmissions.Messages;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Evribex.Tracking.Repository.Transmission.Messages;
using Evribex.Tracking.Repository.Transmission.Messages.Transactional;
using IdentityModel.Client;
using Device = Evribex.Tracking.Repository.Transmission.Interfaces.Messages.Device;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The calls the app makes to the server.
    /// </summary>
    public interface IFacadeService
    {
        void RefreshKnownUrls();
        Task<TokenResponse> Enroll(string activationCode);
        Task<TokenResponse> Refresh(string refreshToken);
        /// <summary>
        /// Returns the new token together with a client already set to certificate mode, so the
        /// caller receives both from one call.
        /// </summary>
        Task<(TokenResponse TokenResponse, ISecureRestClient ClientInCertificateMode)> SwitchDeviceAuth();
        Task<List<HUser>> GetTrackingLocationUsers(DateTimeOffset? lastSyncDate);
        Task<List<HUser>> GetTrackingLocationRevokedUsers(DateTimeOffset? lastSyncDate);
        Task<List<string>> GenerateSerialNumbers(string productCode, string unitType, int nbCodes);
        Task<ProductMessageV2WithMapping> ResolveProductV2(string productCode);
        /// <summary>
        /// Takes an array of codes, where ResolveProductV2 takes a single code.
        /// </summary>
        Task<ProductMessageV2WithMapping> ResolveProductBySkuV2(string[] productCode);
        /// <summary>
        /// Gives three separate markers for where the previous pull stopped: a since date, a
        /// first-sync flag and the id of the last event received.
        /// </summary>
        Task<HSomeAggregatons> GetSomeAggregations(DateTimeOffset? since, bool firstSync, long? lastEventId);
        Task<Device> GetDeviceConfiguration(DateTimeOffset? lastSyncDate);
        Task<List<HCodeFormat>> GetCodeFormats(DateTimeOffset? lastSyncDate);
        Task<ProductMessageV2WithMapping> GetDeviceProducts(DateTimeOffset? lastSyncDate);
        /// <summary>
        /// Besides the date, the caller passes lastTagList as a plain string.
        /// </summary>
        Task<MobileBusinessEntityMessage> GetDeviceBusinessEntities(DateTimeOffset? lastSyncDate, string lastTagList);
        Task<List<HBusinessEntityToBusinessEntity>> GetBusinessEntityLinks();
        /// <summary>
        /// Takes two separate dates, one for item types and one for event types, so each descriptor
        /// kind keeps its own last sync point.
        /// </summary>
        Task<TypeDescriptorMessageV2> GetDeviceDescriptorTypesV2(DateTimeOffset? lastItemTypeSyncDate, DateTimeOffset? lastEventTypeSyncDate);
        Task<LabelPrinting> GetSsccCodes(int numberOfCodes);
        Task DeactivateDevice();
        Task StoreDeviceProperties(IDeviceInfo thisDevice, string databaseSize, string totalProducts, string mobileAppVersion, string lastDbCleanUpResult);
        /// <summary>
        /// A since date plus an optional skip count lets the caller read results in pages;
        /// GetLatestStockMovements takes the same pair.
        /// </summary>
        Task<HSomePreparationEvents> GetSomePreparationEvents2(DateTimeOffset? since, int? skip);
        Task<Response> SendStoreEvent(ObjectEvent msg);
        /// <summary>
        /// Unlike SendStoreEvent, this call also names the tracking location by its code.
        /// </summary>
        Task<Response> SendStoreGenericEvent(StoreGenericEventRequest msg, string trackingLocationCode);
        Task<Response> SendRecallEvent(string transmissionId);
        Task<List<MessageTransmissionStatus>> GetMessagesTransmissionStatusAsync(TransmissionStatusRequest request);
        /// <summary>
        /// Looks up the transmission of one event by its uid and a transmission target type id.
        /// </summary>
        Task<HMobileTransmissionDetail> GetEventTransmissionDetails(string eventUid, int transmissionTargetTypeId);
        Task<Response> SendStoreAggregation(AggregationEvent msg);
        Task<Response> SendStoreNotification(StoreNotification notificationPayload);
        Task<Response> SendStoreDeliveryNoteDocument(DeliveryNote deliveryNote);
        Task<Response> SendStoreInvoiceDocument(Invoice invoiceContainer);
        Task<Response> SendStorePaymentReceiptDocument(PaymentReceipt paymentReceiptContainer);
        Task<HSomeStockMovements> GetLatestStockMovements(DateTimeOffset? since, int? skip);
        Task<HDispatchInfo> GetDispatchInformation(string deliveryNoteNumber);
        Task<AggregationContentResponse> ResolveSscc(string sscc);
    }
}
