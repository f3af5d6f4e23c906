/*
 * Enumerations shared across the app for sections, code-group status, validation, display outcome
 * and field filling.
 */
namespace Evribex.Tracking.Logistic.Mobile;

public enum EnumSection
{
    None,
    Header,
    Document,
    Event,
    Item
}

public enum CodeGroupStatus
{
    /// <summary>
    /// Numbering starts at 1, so Unknown is 4 and a default of 0 matches no member.
    /// </summary>
    KnownFinished = 1,
    KnownOverflow,
    KnownUnfinished,
    Unknown
}

public enum EnumValidationStatus
{
    Undefined,
    Optional,
    Invalid,
    Valid,
    /// <summary>
    /// None shares value 0 with Undefined, so both names compare equal.
    /// </summary>
    None = Undefined
}

public enum DisplayStatus
{
    Success,
    AlreadyScanned,
    Cancelled,
    Error
}

public enum FillBehaviour
{
    Normal,
    Readonly,
    DontValidate
}

public enum FillStatus
{
    Valid,
    Invalid,
    Empty,
    ReadOnly
}
