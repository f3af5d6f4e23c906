namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// An operation's template as loaded for the preparation screen, with the result of loading it.
    /// </summary>
    public class DynamicPropertiesOperation
    {
        public enum OperationStatus
        {
            Ok,
            IntermediateElementLoadingOk,
            InvalidTemplateFormat,
            MissingMandatoryProduct,
            MissingMandatoryReferenceDocument,
            MissingMandatorySoldToMasterData,
            MissingMandatoryStockOwnerMasterData,
            MissingMandatoryTransportMasterData,
            MissingMandatoryVendingMachinesData,
            MissingMandatorytDestinationMasterData,
            MissingPrinterTemplate,
            MissingTemplateData,
            TemplateNotFound,
            UnsupportedVersion,
        }

        public RootObject RootObject { get; set; }

        public OperationStatus Status { get; set; } = OperationStatus.TemplateNotFound;

        /// <summary>
        /// Reads the template; an empty template leaves no RootObject.
        /// </summary>
        public static void InitializeOperation(DynamicPropertiesOperation operation, string json)
        {
            operation.RootObject = string.IsNullOrEmpty(json) ? null : RootObject.GetInputsFromJsonPayload(json);
        }
    }
}
