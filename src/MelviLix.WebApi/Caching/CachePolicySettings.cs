/*
 * Lifetimes, in minutes, of the entries CacheManager writes to each cache.
 */
namespace MelviLix.WebApi.Caching;

public class CachePolicySettings
{
    public int MemoryMinutes { get; set; } = 5;

    public int MemcachedMinutes { get; set; } = 60;
}
