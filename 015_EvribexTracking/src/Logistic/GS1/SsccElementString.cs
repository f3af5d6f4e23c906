/*
 * Element string exposing its SSCC value, or null when absent.
 */
using Evribex.Tracking.Logistic.GS1;

namespace Evribex.Tracking.Logistic.GS1
{
    public class SsccElementString : ElementString
    {
        public string Sscc => this.GetValueOrDefault(ApplicationIdentifier.Sscc);
    }
}
