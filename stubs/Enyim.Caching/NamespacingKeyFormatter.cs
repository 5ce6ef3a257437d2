// Stand-in for the Enyim memcached client: puts a prefix before every key.
namespace Enyim.Caching.Memcached;

public class NamespacingKeyFormatter(string prefix)
{
    public string Format(string key) => prefix + key;
}
