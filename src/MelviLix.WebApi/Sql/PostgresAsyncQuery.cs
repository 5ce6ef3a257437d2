/*
 * AsyncQuery that runs its queries through Npgsql on PostgreSQL.
 */
using Npgsql;

namespace MelviLix.WebApi.Sql;

public class PostgresAsyncQuery(string connectionString) : AsyncQuery(connectionString, NpgsqlFactory.Instance);
