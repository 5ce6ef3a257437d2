// Stand-in for the Enyim memcached client: stores string values as UTF-8.
using System.Text;

namespace Enyim.Caching.Memcached;

public class StringItemFormatter
{
    public byte[] Serialize(string value) => Encoding.UTF8.GetBytes(value);

    public string Deserialize(byte[] data) => Encoding.UTF8.GetString(data);
}
