/*
 * Item with two extra members: whether it can be flagged, and a flagged event type name. The class
 * is obsolete as a compile error.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("No FlaggedItem", true)]
    public class FlaggedItem : Item {
        public bool CanBeFlagged { get; set; }

        public string FlaggedEventType { get; set; }
    }
}
