namespace Evribex.Tracking.Logistic;

public static class InterfaceHelpers
{
    /// <summary>
    /// Joins the parts with no escaping or validation. For example, system code "SAP" and entity
    /// code "1001" give "urn:evribex:tobacco:be:sc:SAP.1001". A null part concatenates as an empty
    /// string, so the prefix is always returned.
    /// </summary>
    public static  string GenerateBusinessEntityKey(string systemCode, string businessEntityCode)
    {
        return "urn:evribex:tobacco:be:sc:" + systemCode + "." + businessEntityCode;
    }

    /// <summary>
    /// Unlike the system-code key, this returns null instead of a bare prefix, so callers must
    /// handle a missing SGLN key.
    /// </summary>
    public static string? GenerateBusinessEntitySglnKey(string gln)
    {
        // Both null and empty input count as missing and give null, not
        // "urn:evribex:tobacco:be:sgln:".
        if (string.IsNullOrEmpty(gln))
        {
            return null;
        }

        return "urn:evribex:tobacco:be:sgln:" + gln;
    }
}
