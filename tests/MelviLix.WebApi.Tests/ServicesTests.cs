/*
 * Tests the background job queue, startup tasks, subscription expiry against the database and the
 * storage locator's paths. The job and subscription tests use TestApp's shared running program.
 * The startup test builds its own host, and the storage test a bare container.
 */
using MelviLix.WebApi.Job;
using MelviLix.WebApi.Sql;
using MelviLix.WebApi.Subscription;
using MelviLix.WebApi.Utils;

namespace MelviLix.WebApi.Tests;

public class ServicesTests
{
    [Fact]
    public async Task QueuedJobRunsAfterAFailingOne()
    {
        var channel = TestApp.Get<JobChannel>();
        var done = new TaskCompletionSource();
        // This job throws when invoked, inside JobRunner's try, so the error is logged and the
        // service moves on.
        await channel.EnqueueAsync((_, _) => throw new InvalidOperationException("job failed"));
        await channel.EnqueueAsync((_, _) => Task.FromResult(done.TrySetResult()));
        // The second job completing shows the queue survived the failure. WaitAsync fails the test
        // after 10 seconds instead of letting it hang.
        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void StartupTasksRunAtStart()
    {
        var ran = false;
        using var factory = TestApp.Factory.WithWebHostBuilder(builder => builder.ConfigureServices(services =>
            services.AddStartupTask(_ => Task.FromResult(ran = true))));
        // Reading Server starts the host; the test expects startup tasks to have finished by the
        // time it returns.
        _ = factory.Server;
        Assert.True(ran);
    }

    [Fact]
    public async Task SubscriptionIsActiveWhileItsExpiryIsAhead()
    {
        string ahead = Guid.NewGuid().ToString(), past = Guid.NewGuid().ToString();
        // The INSERT runs through QueryAsync and its empty result is ignored. CURRENT_DATE plus or
        // minus 1 puts one expiry a day ahead and one a day past.
        await TestApp.Get<IAsyncQuery>().QueryAsync<int>(
            "INSERT INTO Subscriptions (UserId, ExpiresAt) VALUES (@ahead, CURRENT_DATE + 1), (@past, CURRENT_DATE - 1)",
            new { ahead, past });
        var subscriptions = TestApp.Get<ISubscriptionService>();
        Assert.True(await subscriptions.IsActiveAsync(ahead));
        Assert.False(await subscriptions.IsActiveAsync(past));
        // An unknown user has no rows, so it counts as not active.
        Assert.False(await subscriptions.IsActiveAsync(Guid.NewGuid().ToString()));
    }

    [Fact]
    public void StorageLocatorGivesPathsUnderTheRoot()
    {
        var root = Path.GetFullPath("storage");
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Storage:Root"] = root }).Build();
        var locator = new ServiceCollection().AddSingleton<IConfiguration>(configuration).AddStorageLocator()
            .BuildServiceProvider().GetRequiredService<IStorageLocator>();
        // The root is already a full path, so the located path equals a plain Path.Combine of root
        // and name.
        Assert.Equal(Path.Combine(root, "a.txt"), locator.GetPath("a.txt"));
    }
}
