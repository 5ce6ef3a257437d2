/*
 * Two-level read-through cache. A key is looked up in the process's IMemoryCache, then in
 * memcached, which holds JSON text. Only when both miss does the factory run, and its result is
 * written to memcached. Whatever is found or made then also goes into the memory cache.
 */
using Enyim.Caching.Memcached;
using Microsoft.Extensions.Caching.Memory;
using System.Text.Json;

namespace MelviLix.WebApi.Caching;

public interface ICacheManager
{
    /// <summary>
    /// The cached value from memory, else from memcached, else from <paramref name="factory"/>, stored in both.
    /// </summary>
    Task<T?> GetOrCreateAsync<T>(string key, Func<Task<T>> factory);
}

public class CacheManager(IMemoryCache memory, IMemcachedCluster memcached, CachePolicySettings? settings)
    : ICacheManager
{
    private readonly CachePolicySettings _settings = settings ?? new CachePolicySettings();

    public async Task<T?> GetOrCreateAsync<T>(string key, Func<Task<T>> factory)
    {
        if (memory.TryGetValue(key, out T? value)) return value;

        var json = await memcached.GetAsync(key);
        if (json is not null)
        {
            value = JsonSerializer.Deserialize<T>(json);
        }
        else
        {
            value = await factory();
            // A null result is stored as the JSON text null, so a later memcached read counts it
            // as a hit.
            await memcached.SetAsync(key, JsonSerializer.Serialize(value), TimeSpan.FromMinutes(_settings.MemcachedMinutes));
        }

        // Set returns the value it stores, so this line both caches and returns it.
        return memory.Set(key, value, TimeSpan.FromMinutes(_settings.MemoryMinutes));
    }
}
