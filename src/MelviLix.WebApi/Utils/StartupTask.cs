/*
 * Wraps a delegate as an IStartupTask that runs it with the given service provider.
 */
namespace MelviLix.WebApi.Utils;

public interface IStartupTask
{
    Task ExecuteAsync(IServiceProvider serviceProvider);
}

public class StartupTask(Func<IServiceProvider, Task> action) : IStartupTask
{
    public Task ExecuteAsync(IServiceProvider serviceProvider) => action(serviceProvider);
}
