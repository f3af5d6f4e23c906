namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    /// <summary>
    /// The server's services, each with its base address in KnownUrls. The facade's names for them are aliases.
    /// </summary>
    public enum ServiceTypes
    {
        Certificate,
        DeviceService,
        DeviceTransmission,
        ExternalSystem,
        TokenOnlyAuthentication,
        CertificateAuthentication,
        BasicStockControl,
        Tracking,
        Audit,
        Aggregation,

        Idp = TokenOnlyAuthentication,
        Iam = CertificateAuthentication,
        Messages = DeviceService,
        Transmission = DeviceTransmission,
        TransmissionTransactional = ExternalSystem,
        ReportingTransactional = BasicStockControl,
        Events = Tracking,
        Device = Audit
    }
}
