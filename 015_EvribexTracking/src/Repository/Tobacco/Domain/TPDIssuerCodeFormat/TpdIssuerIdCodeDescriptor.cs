/*
 * Describes one issuer code format: the issuer and country it belongs to, its anchored regex, and
 * the named groups that form the identifier and the code type. All joins every issuer's list in a
 * fixed order and copies it with ToList. Each issuer's All is therefore read once here, and the
 * same descriptor and Regex instances are reused afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evribex.Tracking.Repository.Tobacco.Domain.TPDIssuerCodeFormat;

internal class TpdIssuerIdCodeDescriptor
{
    public TpdIssuers Issuer { get; init; }
    /// <summary>
    /// Returns the pattern text the Regex was built from.
    /// </summary>
    public string RegularExpression => RegexExpression.ToString();
    /// <summary>
    /// Set through an initializer; if left unset, RegularExpression throws NullReferenceException.
    /// </summary>
    public Regex RegexExpression { get; init; } = null!;
    public string[] RegexListOfGroupsForCodeType { get; init; } = null!;
    public string[] RegexListOfGroupsForIdentifier { get; init; } = null!;
    public string CodeFormatName { get; init; } = null!;
    public string Country { get; init; } = null!;
    public bool IsHumanReadable { get; init; } = false;

    public static IEnumerable<TpdIssuerIdCodeDescriptor> All { get; } =
        (AAMSIssuerItems.All)
        .Concat(AKDIssuerItems.All)
        .Concat(ALLIssuerItems.All)
        .Concat(ATOSIssuerItems.All)
        .Concat(BDRIssuerItems.All)
        .Concat(BNBIssuerItems.All)
        .Concat(CNINIssuerItems.All)
        .Concat(DLRIssuerItems.All)
        .Concat(FNMTIssuerItems.All)
        .Concat(GSISIssuerItems.All)
        .Concat(IDKITIssuerItems.All)
        .Concat(INCERTIssuerItems.All)
        .Concat(INCMIssuerItems.All)
        .Concat(INGIssuerItems.All)
        .Concat(MVGIssuerItems.All)
        .Concat(NDNIssuerItems.All)
        .Concat(OPSECIssuerItems.All)
        .Concat(PWPWIssuerItems.All)
        .Concat(RTCIssuerItems.All)
        .Concat(SMNIssuerItems.All)
        .Concat(STCIssuerItems.All)
        .Concat(STIIssuerItems.All)
        .ToList();
}
