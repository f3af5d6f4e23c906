/*
 * Maps the Features table: a supplied integer key with a feature name and a category.
 */
using System;

using SQLite;
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("Features")]
    [Obsolete("Use Realm", true)]
    public class Feature
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string FeatureName { get; set; }
        public string Category { get; set; }
    }
}
