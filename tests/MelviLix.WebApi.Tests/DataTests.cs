/*
 * Tests against the PostgreSQL database and memcached that TestApp's program uses. They cover
 * reading the Settings table through AsyncQuery and how often CacheManager's factory runs when two
 * memory caches share one memcached. They also check that the PostgreSQL setup fails without a
 * connection string.
 */
using Enyim.Caching.Memcached;
using MelviLix.WebApi.Caching;
using MelviLix.WebApi.Sql;
using Microsoft.Extensions.Caching.Memory;

namespace MelviLix.WebApi.Tests;

public class DataTests
{
    [Fact]
    public async Task QueryServiceReadsSettings()
    {
        // The cast reaches MemcachedClusterHosts, which IAsyncQuery does not declare.
        var query = (AsyncQuery)TestApp.Get<IAsyncQuery>();
        Assert.Equal("localhost:11211", query.MemcachedClusterHosts());
        Assert.Contains("MemcachedClusterHosts", await query.QueryAsync<string>("SELECT Name FROM Settings"));
    }

    [Fact]
    public async Task CacheCallsTheFactoryOnceAndSharesThroughMemcached()
    {
        // A fresh key, so no entry left in memcached by an earlier run is hit.
        var key = Guid.NewGuid().ToString("N");
        var calls = 0;
        Func<Task<int>> factory = () => Task.FromResult(++calls * 7);
        var cache = TestApp.Get<ICacheManager>();
        Assert.Equal(7, await cache.GetOrCreateAsync(key, factory));
        Assert.Equal(7, await cache.GetOrCreateAsync(key, factory));
        // A new, empty memory cache stands for another process; its only way to the value is
        // memcached.
        var other = new CacheManager(new MemoryCache(new MemoryCacheOptions()), TestApp.Get<IMemcachedCluster>(), null);
        Assert.Equal(7, await other.GetOrCreateAsync(key, factory));
        // Trace: the first call runs the factory (calls 1, value 7), the second hits memory, the
        // third hits memcached, so there is one call.
        Assert.Equal(1, calls);
    }

    [Fact]
    public void PostgreSetupWithoutConnectionStringThrows()
    {
        var error = Assert.Throws<InvalidOperationException>(() =>
            new ServiceCollection().AddMelviLixWebApiWithPostgre(new ConfigurationBuilder().Build()));
        Assert.Contains("SqlServer", error.Message);
    }
}
