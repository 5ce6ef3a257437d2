/*
 * Registers StorageLocator as the single shared IStorageLocator of the container.
 */
namespace MelviLix.WebApi.Utils;

public static class StorageLocatorExtensions
{
    public static IServiceCollection AddStorageLocator(this IServiceCollection services) =>
        services.AddSingleton<IStorageLocator, StorageLocator>();
}
