namespace MelviLix.WebApi.Utils;

public interface IStorageLocator
{
    /// <summary>
    /// The full path of a stored file under the configured "Storage:Root".
    /// </summary>
    string GetPath(string fileName);
}

public class StorageLocator(IConfiguration configuration) : IStorageLocator
{
    /// <summary>
    /// A missing Storage:Root throws. A relative root resolves against the current directory.
    /// </summary>
    public string GetPath(string fileName) => Path.GetFullPath(Path.Combine(configuration["Storage:Root"]!, fileName));
}
