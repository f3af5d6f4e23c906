using System;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static class KeyExtensions
    {
        /// <summary>
        /// A new unique key that starts with the tracking location's id.
        /// </summary>
        public static string NewTlPrefixedKey(this int trackingLocationId) => $"{trackingLocationId}-{Guid.NewGuid():N}";
    }

    public static class DateTimeExtension
    {
        public static DateTimeOffset RemoveMilliseconds(this DateTimeOffset value) =>
            value.AddTicks(-(value.Ticks % TimeSpan.TicksPerSecond));

        public static DateTimeOffset RemoveMicroseconds(this DateTimeOffset value) =>
            value.AddTicks(-(value.Ticks % TimeSpan.TicksPerMillisecond));
    }

    /// <summary>
    /// Small helpers for tasks, mapping and item types.
    /// </summary>
    public static class MobileExtensions
    {
        /// <summary>
        /// The code without the control characters a scanner adds (line ends, tabs), keeping the GS1
        /// group separator that element strings need, and without surrounding spaces.
        /// </summary>
        public static string RemoveSpecialCharacters(this string code) =>
            code == null ? null : new string(code.Where(c => c == '\u001d' || !char.IsControl(c)).ToArray()).Trim();


        /// <summary>
        /// Awaits the task and throws the first inner exception of an AggregateException instead of the aggregate.
        /// </summary>
        public static async Task<T> UnwrapAggregateExceptions<T>(this Task<T> task)
        {
            try
            {
                return await task;
            }
            catch (AggregateException e) when (e.InnerExceptions.Count > 0)
            {
                throw e.Flatten().InnerExceptions.First();
            }
        }

        /// <summary>
        /// Maps an object to another type: the legacy SQLite rows through their own mapper, the rest through the
        /// entity mapper.
        /// </summary>
        public static T Map<T>(this object source) where T : class =>
            source?.GetType().IsDefined(typeof(SQLite.TableAttribute), true) == true
                ? SqliteEntityMapper.Map<T>(source)
                : EntityMapper.Map<T>(source);

        public static bool Is(this string documentType, DocumentTypes type) =>
            string.Equals(documentType, type.ToString(), StringComparison.OrdinalIgnoreCase);

        public static T GetById<T>(this Realm realm, long? id) where T : IRealmObject => realm.Find<T>(id);

        public static RItemTypeDescriptor GetItemTypeDescriptor(this RItem item) => item?.Realm?.Find<RItemTypeDescriptor>(item.ItemTypeId);

        /// <summary>
        /// An item whose code is a GTIN (its type is Gtin): it is sent as its code. Other codes (an SGTIN, an SSCC) are
        /// sent with the product and GTIN they were resolved to.
        /// </summary>
        public static bool IsGtinCode(this RItem item) => item.GetItemTypeDescriptor().IsOfItemType(ItemType.Gtin);

        /// <summary>
        /// An undefined type matches no type.
        /// </summary>
        public static bool IsOfItemType(this RItemTypeDescriptor descriptor, ItemType type) =>
            descriptor != null && descriptor.ItemType != ItemType.Undefined && descriptor.ItemType == type;

        public static bool IsSSCC(this RItemTypeDescriptor descriptor) => descriptor.IsOfItemType(ItemType.Sscc);

        public static bool IsDorveraCard(this RItemTypeDescriptor descriptor) =>
            descriptor.IsOfItemType(ItemType.DorveraCard) || descriptor.IsOfItemType(ItemType.DorveraCardV1);
    }
}
