using Dapper;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace MelviLix.WebApi.Sql;

public interface IAsyncQuery
{
    Task<IEnumerable<T>> QueryAsync<T>(string sql, object? param = null);
}

/// <summary>
/// Runs Dapper queries on the database of an ADO.NET provider factory, SQL Server's when none is given.
/// </summary>
public class AsyncQuery(string connectionString, DbProviderFactory? factory) : IAsyncQuery
{
    /// <summary>
    /// Null selects SQL Server. PostgresAsyncQuery passes Npgsql's factory.
    /// </summary>
    private readonly DbProviderFactory _factory = factory ?? SqlClientFactory.Instance;

    public async Task<IEnumerable<T>> QueryAsync<T>(string sql, object? param = null)
    {
        // A new connection per query, disposed on return. Dapper opens the closed connection
        // itself.
        await using var connection = _factory.CreateConnection()!;
        connection.ConnectionString = connectionString;
        // Dapper buffers rows by default, so callers can enumerate them after the connection is
        // disposed.
        return await connection.QueryAsync<T>(sql, param);
    }

    /// <summary>
    /// The comma-separated host:port list of the memcached cluster, from the Settings table.
    /// </summary>
    public string MemcachedClusterHosts() =>
        QueryAsync<string>("SELECT Value FROM Settings WHERE Name = 'MemcachedClusterHosts'")
            .GetAwaiter().GetResult().SingleOrDefault()
        ?? throw new InvalidOperationException("The MemcachedClusterHosts setting is missing.");
}
