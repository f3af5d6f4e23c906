using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    /// <summary>
    /// Derived-class members are written after all BusinessEntity members, so taxNumber comes last.
    /// </summary>
    [DataContract(Name = "financialBusinessEntity")]
    public class FinancialBusinessEntity : BusinessEntity
    {
        [DataMember(Name = "taxNumber", IsRequired = false)]
        public string? TaxNumber { get; set; }
    }
}
