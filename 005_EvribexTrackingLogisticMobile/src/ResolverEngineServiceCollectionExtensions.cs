using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static class ResolverEngineServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the resolver engine and every code resolver its maps can name. Each engine holds its own realm
        /// instance, so each caller gets its own engine.
        /// </summary>
        public static IServiceCollection AddResolverEngine(this IServiceCollection services)
        {
            foreach (var resolver in typeof(ResolverEngine).Assembly.GetTypes()
                         .Where(t => t.IsClass && !t.IsAbstract && typeof(IItemResolver).IsAssignableFrom(t) && t.GetConstructors().Any()))
            {
                services.AddTransient(resolver);
            }

            services.AddTransient<ResolverEngine>();
            services.AddTransient<IResolverEngine>(sp => sp.GetRequiredService<ResolverEngine>());
            return services;
        }
    }
}
