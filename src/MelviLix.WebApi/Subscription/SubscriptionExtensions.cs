/*
 * Registers SubscriptionService as the single shared ISubscriptionService of the container.
 */
namespace MelviLix.WebApi.Subscription;

public static class SubscriptionExtensions
{
    public static IServiceCollection AddSubscription(this IServiceCollection services) =>
        services.AddSingleton<ISubscriptionService, SubscriptionService>();
}
