/*
 * Event data carrying a category's index and whether it is complete.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class CategoryStatusEventArgs : EventArgs
    {
        public int CategoryIndex { get; set; }

        public bool Complete { get; set; }
    }
}
