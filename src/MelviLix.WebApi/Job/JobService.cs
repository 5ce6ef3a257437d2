namespace MelviLix.WebApi.Job;

/// <summary>
/// Hands each queued job to the runner, in order, until the host stops.
/// </summary>
public class JobService(JobChannel channel, JobRunner runner) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await foreach (var job in channel.ReadAllAsync(stoppingToken))
        {
            // Awaited, so jobs run one at a time in queue order.
            await runner.RunAsync(job, stoppingToken);
        }
    }
}
