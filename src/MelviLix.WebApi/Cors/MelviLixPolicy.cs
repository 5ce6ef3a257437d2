namespace MelviLix.WebApi.Cors;

public static class MelviLixPolicy
{
    /// <summary>
    /// AddMelviLixCorsPolicy registers the policy under this name, and DefaultPolicyName returns
    /// the same name.
    /// </summary>
    private const string PolicyName = "MelviLixOpen";

    public static string DefaultPolicyName() => PolicyName;

    /// <summary>
    /// Adds the open CORS policy: any origin, header and method.
    /// </summary>
    public static IServiceCollection AddMelviLixCorsPolicy(this IServiceCollection services) =>
        services.AddCors(options => options.AddPolicy(PolicyName,
            policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
}
