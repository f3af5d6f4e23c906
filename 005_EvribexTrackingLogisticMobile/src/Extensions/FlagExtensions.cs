using System;

namespace Evribex.Tracking.Logistic.Mobile.Extensions
{
    public static class FlagExtensions
    {
        public static int AsInt(this Enum flag) => Convert.ToInt32(flag);
    }

    /// <summary>
    /// The synchronization states of the legacy store's events.
    /// </summary>
    public enum SyncStateTypes : byte
    {
        NotSynced = SyncState.NotSynced,
        Synced = SyncState.Synchronized
    }
}

namespace Evribex.Tracking.Logistic.Mobile.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The value of that name, ignoring case, or the enum's default value.
        /// </summary>
        public static T ToEnum<T>(this string value) where T : struct, Enum => Enum.TryParse<T>(value, true, out var result) ? result : default;
    }
}
