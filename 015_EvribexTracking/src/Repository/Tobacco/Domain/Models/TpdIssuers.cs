namespace Evribex.Tracking.Repository.Tobacco.Domain.Models
{
    /// <summary>
    /// The ID issuers of the EU tobacco products directive (TPD) traceability system.
    /// </summary>
    public enum TpdIssuers
    {
        AAMS, AKD, ALL, ATOS, BDR, BNB, CNIN, DLR, FNMT, GSIS, IDKIT, INCERT, INCM, ING, MVG, NDN, OPSEC, PWPW, RTC, SMN, STC, STI
    }
}
