using System.Threading.Channels;

namespace MelviLix.WebApi.Job;

/// <summary>
/// The queue of background jobs; each job gets a scoped service provider and the host's stopping token.
/// </summary>
public class JobChannel
{
    /// <summary>
    /// Unbounded, so EnqueueAsync never waits for room. Jobs pile up in memory while the runner is
    /// busy.
    /// </summary>
    private readonly Channel<Func<IServiceProvider, CancellationToken, Task>> _channel =
        Channel.CreateUnbounded<Func<IServiceProvider, CancellationToken, Task>>();

    public ValueTask EnqueueAsync(Func<IServiceProvider, CancellationToken, Task> job) =>
        _channel.Writer.WriteAsync(job);

    public IAsyncEnumerable<Func<IServiceProvider, CancellationToken, Task>> ReadAllAsync(CancellationToken token) =>
        _channel.Reader.ReadAllAsync(token);
}
