/*
 * Converts a byte count to kilobytes by dividing by 1024 in float precision, then widening the
 * result to double.
 */
using System.ComponentModel.Design.Serialization;
using System.Data.Common;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    public class Conversion
    {
        public static double BytesToKilobytes(long bytes)
        {
            return (double)((float)bytes / 1024);
        }
    }
}
