namespace MelviLix.WebApi.Job;

/// <summary>
/// Runs one job in its own scope; a failing job is logged.
/// </summary>
public class JobRunner(IServiceScopeFactory scopeFactory, ILogger<JobRunner> logger)
{
    public async Task RunAsync(Func<IServiceProvider, CancellationToken, Task> job, CancellationToken token)
    {
        // Each job gets its own scope, disposed after the job even when it throws.
        await using var scope = scopeFactory.CreateAsyncScope();
        try
        {
            await job(scope.ServiceProvider, token);
        }
        catch (Exception ex)
        {
            // Caught so one failing job does not end the service's read loop.
            logger.LogError(ex, "Background job failed");
        }
    }
}
