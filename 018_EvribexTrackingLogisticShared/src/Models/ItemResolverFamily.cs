/*
 * Pairs a code family with an optional custom resolver string, which defaults to null.
 */
using Evribex.Tracking.Logistic.Shared.Enums;

namespace Evribex.Tracking.Logistic.Shared.Models
{
    public record ItemResolverFamily(CodeFamily CodeFamily, string? CustomResolver = null);
}
