using Microsoft.AspNetCore.Mvc.Testing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelviLix.WebApi.Tests;

/// <summary>
/// The program as Main joins it, on the PostgreSQL and memcached that .ci/services starts.
/// </summary>
internal static class TestApp
{
    /// <summary>
    /// One host for all tests. Parallelization is off because they share it and its database.
    /// </summary>
    internal static readonly WebApplicationFactory<Program> Factory = new();

    internal static T Get<T>() where T : notnull => Factory.Services.GetRequiredService<T>();
}
