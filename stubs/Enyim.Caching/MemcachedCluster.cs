// Stand-in for the Enyim memcached client: memcached's text protocol over TCP, one connection per call.
using System.Net.Sockets;
using System.Text;

namespace Enyim.Caching.Memcached;

public interface IMemcachedCluster
{
    /// <summary>The stored value, or null when the key is not in memcached.</summary>
    Task<string?> GetAsync(string key);

    Task SetAsync(string key, string value, TimeSpan expiry);
}

public class MemcachedCluster(string[] hosts, NamespacingKeyFormatter keyFormatter, StringItemFormatter itemFormatter)
    : IMemcachedCluster
{
    public async Task<string?> GetAsync(string key)
    {
        key = keyFormatter.Format(key);
        using var client = await ConnectAsync(key);
        var stream = client.GetStream();
        await stream.WriteAsync(Encoding.ASCII.GetBytes($"get {key}\r\n"));
        var header = ReadLine(stream).Split(' '); // "VALUE <key> <flags> <bytes>" or "END"
        if (header[0] != "VALUE") return null;
        var data = new byte[int.Parse(header[3]) + 2];
        await stream.ReadExactlyAsync(data);
        return itemFormatter.Deserialize(data[..^2]);
    }

    public async Task SetAsync(string key, string value, TimeSpan expiry)
    {
        key = keyFormatter.Format(key);
        var data = itemFormatter.Serialize(value);
        using var client = await ConnectAsync(key);
        var stream = client.GetStream();
        byte[] request = [.. Encoding.ASCII.GetBytes($"set {key} 0 {(int)expiry.TotalSeconds} {data.Length}\r\n"), .. data, .. "\r\n"u8];
        await stream.WriteAsync(request);
        var reply = ReadLine(stream);
        if (reply != "STORED") throw new InvalidOperationException($"memcached: {reply}");
    }

    private async Task<TcpClient> ConnectAsync(string key)
    {
        var host = hosts[key.Sum(c => c) % hosts.Length].Trim().Split(':');
        var client = new TcpClient();
        await client.ConnectAsync(host[0], int.Parse(host[1]));
        return client;
    }

    private static string ReadLine(Stream stream)
    {
        var line = new StringBuilder();
        for (int b; (b = stream.ReadByte()) != '\n';)
        {
            if (b < 0) throw new EndOfStreamException();
            if (b != '\r') line.Append((char)b);
        }
        return line.ToString();
    }
}
