/*
 * Deletes a Realm object along with related objects it reaches through public properties whose
 * type is, or is an IList of, a RealmObject that also implements ICanBeOrphaned. Reflection finds
 * these properties once per type and caches them. The object graph is walked depth-first and
 * collected before the root is removed. Each collected dependant is then removed only if it still
 * reports itself orphaned.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public static class CascadeDeleteExtensions
    {
        /// <summary>
        /// Maps each runtime type to its cascadable properties. CascadableRealmProperties fills it
        /// lazily, so the reflection scan runs once per type instead of on every delete.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, IList<PropertyInfo>> cascadableRealmDependants = new ConcurrentDictionary<Type, IList<PropertyInfo>>();
        private static bool IsCascadeDeletable(this Type type)
        {
            return typeof(RealmObject).IsAssignableFrom(type) && typeof(ICanBeOrphaned).IsAssignableFrom(type);
        }

        /// <summary>
        /// Matches only a declared type of exactly IList&lt;T&gt;. List&lt;T&gt;,
        /// IEnumerable&lt;T&gt; and IQueryable&lt;T&gt; properties, such as backlinks, are never
        /// followed.
        /// </summary>
        private static bool IsListOfCascadeDeletable(this Type type)
        {
            if (!type.IsGenericType)
            {
                return false;
            }

            if (type.GetGenericTypeDefinition() != typeof(IList<>))
            {
                return false;
            }

            var parameters = type.GetGenericArguments();
            return parameters != null && parameters.Length == 1 && parameters[0].IsCascadeDeletable();
        }

        public static IList<PropertyInfo> CascadableRealmProperties(this Type t)
        {
            return cascadableRealmDependants.GetOrAdd(t, type =>
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Cast<PropertyInfo>()
                .Where(p => p.CanRead && (p.PropertyType.IsCascadeDeletable() || p.PropertyType.IsListOfCascadeDeletable())).ToList());
        }

        /// <summary>
        /// Yields depth-first, with each object placed after its own dependants, so the root always
        /// comes last. A null single-object property yields nothing because of the null check
        /// below.
        /// </summary>
        private static IEnumerable<RealmObject> GetDependantObjects(this RealmObject realmObject)
        {
            if (realmObject == null)
            {
                yield break;
            }

            foreach (var prop in realmObject.GetType().CascadableRealmProperties())
            {
                if (prop.PropertyType.IsCascadeDeletable())
                {
                    foreach (var item in ((RealmObject)prop.GetValue(realmObject)).GetDependantObjects())
                    {
                        yield return item;
                    }
                }
                else
                {
                    foreach (var item in ((IEnumerable)prop.GetValue(realmObject)).Cast<RealmObject>().SelectMany(GetDependantObjects))
                    {
                        yield return item;
                    }
                }
            }

            yield return realmObject;
        }

        public static void RemoveCascade(this Realm realm, RealmObject realmObject, bool check = false)
        {
            if (check)
            {
                var orphanedObject = realmObject as ICanBeOrphaned;
                if (orphanedObject == null || !realmObject.IsValid || !orphanedObject.Orphaned)
                {
                    return;
                }
            }

            // Dependants are gathered before the root is removed, while its properties can still
            // be read.
            var deps = realmObject.GetDependantObjects().ToList();

            realm.Remove(realmObject);
            if (deps.Count > 0)
            {
                // Drops the root, which GetDependantObjects yielded last. Each remaining dependant
                // goes through the checked path, so one whose Orphaned is false is kept. One
                // already removed by an earlier recursion is skipped because it is no longer
                // valid.
                deps.RemoveAt(deps.Count - 1);
                foreach (var dep in deps)
                {
                    realm.RemoveCascade(dep, true);
                }
            }
        }
    }
}
