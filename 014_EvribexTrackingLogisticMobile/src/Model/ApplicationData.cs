/*
 * Key/value row of the ApplicationData table in the SQLite store; Key is the primary key, so each
 * key maps to one Value. The class is obsolete as a compile error.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using Xamarin.Forms;
using EnumExtensions = Evribex.Tracking.Logistic.Mobile.Extensions.EnumExtensions;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("ApplicationData")]
    public class ApplicationData {
        [PrimaryKey]
        [MaxLength(50)]
        public string Key { get; set; }

        [MaxLength(200)]
        public string Value { get; set; }
    }
}
