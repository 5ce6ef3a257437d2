using MelviLix.WebApi.Sql;

namespace MelviLix.WebApi.Subscription;

public interface ISubscriptionService
{
    /// <summary>
    /// Whether the user has a subscription whose expiry is still ahead.
    /// </summary>
    Task<bool> IsActiveAsync(string userId);
}

public class SubscriptionService(IAsyncQuery query) : ISubscriptionService
{
    /// <summary>
    /// Expiry is compared with the database clock and must be strictly later. Unknown users give
    /// false.
    /// </summary>
    public async Task<bool> IsActiveAsync(string userId) =>
        (await query.QueryAsync<int>(
            "SELECT 1 FROM Subscriptions WHERE UserId = @userId AND ExpiresAt > CURRENT_TIMESTAMP", new { userId }))
        .Any();
}
