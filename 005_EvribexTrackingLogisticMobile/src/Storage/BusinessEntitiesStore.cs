using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Model;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Storage
{
    /// <summary>
    /// Keeps the business entities that the device needs whatever the server sends.
    /// </summary>
    public static class BusinessEntitiesStore
    {
        /// <summary>
        /// Adds the catch-all route (id 9, every destination) when it is missing, as the database's
        /// first opening does; returns the number of routes added.
        /// </summary>
        public static async Task<int> EnsureVirtualRouteExists(Realm realm)
        {
            if (realm.All<RBusinessEntity>().Any(b => b.Id == 9))
            {
                return 0;
            }

            await realm.WriteEx(() => RealmGate.CreateVirtualRoute(realm));
            return 1;
        }
    }
}
