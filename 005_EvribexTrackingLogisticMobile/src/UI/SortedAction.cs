/*
 * Pairs a callback with an integer sort priority for ordered execution.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public class SortedAction
    {
        public Action Action { get; set; } = null;
        public int Priority { get; set; } = 0;
    }
}
