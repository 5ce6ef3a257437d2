/*
 * Logs each message at Information level under the BotLog category.
 */
namespace MelviLix.WebApi.Utils;

public interface IBotLog
{
    void Write(string message);
}

public class BotLog(ILogger<BotLog> logger) : IBotLog
{
    public void Write(string message) => logger.LogInformation("{Message}", message);
}
