/*
 * Pairs an item's key with its code and carries no table mapping.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    public class ItemId
    {
        public long Id { get; set; }
        public string ItemCode { get; set; }
    }
}
