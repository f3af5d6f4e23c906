/*
 * Answers role checks from an in-memory set of MobileRoles built from stored role records. The
 * constructor loads the set from a short-lived Realm, and RefreshCache can later replace it with
 * another role list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class RoleAuthorizationProvider : IRoleAuthorizationProvider
    {
        private HashSet<MobileRoles> Roles { get; set; }

        public RoleAuthorizationProvider(Func<Realm> realmFactory)
        {
            using (var realm = realmFactory())
            {
                // The HashSet is filled eagerly inside RefreshCache, so the role records are read
                // before the Realm is disposed.
                this.RefreshCache(realm.All<RRole>());
            }
        }

        public bool CheckAuthorization(MobileRoles mobileRole)
        {
            // None needs no role and is always granted.
            if (mobileRole == MobileRoles.None)
                return true;
            return Roles?.Contains(mobileRole) ?? false;
        }

        /// <summary>
        /// Refresh roles cache so crosschecks are faster
        /// </summary>
        public void RefreshCache(IEnumerable<RRole> roles)
        {
            Roles = new HashSet<MobileRoles>(roles
                .Select(r => Enum.TryParse<MobileRoles>(r.Name, true, out var role) ? role : (MobileRoles?)null)
                .Where(r => r.HasValue)
                .Select(r => r.Value)
                .Distinct());
        }
    }
}
