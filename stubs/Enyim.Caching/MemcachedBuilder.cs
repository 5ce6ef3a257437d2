// Stand-in for the Enyim memcached client: chooses the formatters of the registered cluster.
namespace Enyim.Caching.Memcached;

public class MemcachedBuilder
{
    internal Func<IServiceProvider, NamespacingKeyFormatter> KeyFormatter { get; private set; } =
        _ => new NamespacingKeyFormatter("");

    internal Func<IServiceProvider, StringItemFormatter> ItemFormatter { get; private set; } =
        _ => new StringItemFormatter();

    public MemcachedBuilder UseKeyFormatter(Func<IServiceProvider, NamespacingKeyFormatter> factory)
    {
        KeyFormatter = factory;
        return this;
    }

    public MemcachedBuilder UseItemFormatter(Func<IServiceProvider, StringItemFormatter> factory)
    {
        ItemFormatter = factory;
        return this;
    }
}
