/*
 * Logs each message at Information level under the SecurityLog category, as a Message value.
 */
namespace MelviLix.WebApi.Utils;

public interface ISecurityLog
{
    void Write(string message);
}

public class SecurityLog(ILogger<SecurityLog> logger) : ISecurityLog
{
    public void Write(string message) => logger.LogInformation("{Message}", message);
}
