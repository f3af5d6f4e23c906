/*
 * Describes the parent unit being scanned into, and owns the Sscc object assigned to it.
 */
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile.ViewModels
{
    public class CurrentParentContext
    {
        private ISscc sscc;

        /// <summary>
        /// A different value disposes the old one, and null also disposes it; assigning the same
        /// instance again does nothing.
        /// </summary>
        public ISscc Sscc
        {
            get => sscc; set
            {
                if (sscc != value)
                {
                    sscc?.Dispose();
                    sscc = value;
                }
            }
        }

        public UnitType UnitType { get; set; }

        public bool ItemReadOnly { get; set; }

        public bool UnitTypeReadOnly { get; set; }
    }
}
