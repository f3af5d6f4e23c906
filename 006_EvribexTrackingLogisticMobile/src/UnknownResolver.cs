/*
 * Resolves every code to an unknown tracked item, whatever the descriptor or code.
 */
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class UnknownResolver : IItemResolver
    {
        public ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string? code)
        {
            return ResolverResult.UnknownTrackedItem();
        }

        /// <summary>
        /// A shared instance, since the resolver holds no state.
        /// </summary>
        public static UnknownResolver Instance { get; } = new UnknownResolver();
    }
}
