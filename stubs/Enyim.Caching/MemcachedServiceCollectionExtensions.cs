// Stand-in for the Enyim memcached client, which no registry here serves: only what MelviLix.WebApi calls.
using Microsoft.Extensions.DependencyInjection;

namespace Enyim.Caching.Memcached;

public static class MemcachedServiceCollectionExtensions
{
    /// <summary>Registers an <see cref="IMemcachedCluster"/> on a comma-separated host:port list.</summary>
    public static MemcachedBuilder AddMemcached(this IServiceCollection services, string hosts)
    {
        var builder = new MemcachedBuilder();
        services.AddSingleton<IMemcachedCluster>(sp =>
            new MemcachedCluster(hosts.Split(','), builder.KeyFormatter(sp), builder.ItemFormatter(sp)));
        return builder;
    }
}
