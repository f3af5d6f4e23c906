/*
 * Totals scanned quantities and limits for one localized unit type across the parent's groups.
 * Count sums item Quantity over every matching group, and Limit sums their limits with a missing
 * limit counted as 0. For example, two "Box" groups with limits 3 and none give a Limit of 3.
 */
using Evribex.Tracking.Logistic.Mobile.Model;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class Unit
    {
        public Unit(CodeCounterViewModel parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public CodeCounterViewModel Parent { get; set; }
        public string Name { get; set; }
        public int Count
        {
            get
            {
                return Parent.Groups.Where(x => x.UnitTypeLocalized == Name).Select(x => x.Codes.Select(c => c.Quantity).Sum()).Sum();
            }
        }

        public int Limit
        {
            get
            {
                return Parent.Groups.Where(x => x.UnitTypeLocalized == Name).Select(x => x.Limit.GetValueOrDefault()).Sum();
            }
        }
    }
}
