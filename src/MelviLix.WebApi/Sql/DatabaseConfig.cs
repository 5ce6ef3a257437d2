namespace MelviLix.WebApi.Sql;

/// <summary>
/// The "ConnectionStrings" section.
/// </summary>
public class DatabaseConfig
{
    /// <summary>
    /// The connection string. The Postgres setup requires this entry too.
    /// </summary>
    public string? SqlServer { get; set; }
}
