using System;

namespace Evribex.Tracking.Logistic
{
    /// <summary>
    /// Bit flags stored in BusinessEntity.Flags.
    /// </summary>
    [Flags]
    public enum BusinessEntityFlags
    {
        None = 0,

        /// <summary>
        /// This isn't used any more
        /// </summary>
        [Obsolete]
        IsActive = 1,

        /// <summary>
        /// This isn't used any more
        /// </summary>
        [Obsolete]
        IsMissing = 2,

        /// <summary>
        /// This isn't used any more
        /// </summary>
        [Obsolete]
        IsManuallyCreated = 4,

        IsDefault = 16,

        #region CONTRACT

        /// <summary>
        /// This isn't used any more
        /// </summary>
        [Obsolete]
        UseLocalVersions = 1073741824,

        /// <summary>
        /// Destination type flags
        /// </summary>
        DestinationType_Laboratory = 101,
        /// <summary>
        /// The destination values are not single bits. For example, 101 is 64 + 32 + 4 + 1, so they
        /// overlap with each other and with the low flags under bitwise tests.
        /// </summary>
        DestinationType_WasteDisposalCentre = 102,
        DestinationType_NationalAuthority = 103,
        DestinationType_InternationalGovernmentalOrganisation = 104,
        DestinationType_Embassy = 105,
        DestinationType_MilitaryBase = 106
        #endregion
    }
}
