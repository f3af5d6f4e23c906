using System.Collections.Generic;
using System.Linq;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static class TempHackExtensions
    {
        /*
         * On Realm v4.0.0 ToList does not work as expected. It returns a partial list of tracks.
         * This extension method has been created as a temporary solution.
         */
        public static List<T> ToListHackP1<T>(this IEnumerable<T> e)
        {
            return e.ToList();
        }
    }
}
