using MelviLix.WebApi.Cors;
using MelviLix.WebApi.Middleware;

namespace MelviLix.WebApi;

public static class ApplicationExtensions
{
    /// <summary>
    /// Enables MelviLix CORS policy using <see cref="CorsMiddlewareExtensions.UseCors(IApplicationBuilder, string)"/> 
    /// </summary>
    /// <param name="app">Web Application</param>
    /// <returns>The same application, now with CORS enabled</returns>
    public static IApplicationBuilder UseMelviLixOpenCORS(this IApplicationBuilder app)
    {
        // The policy name must match the one registered by AddMelviLixCorsPolicy.
        app.UseCors(MelviLixPolicy.DefaultPolicyName());
        return app;
    }

    public static IApplicationBuilder UseMelviLixMiddleware(this IApplicationBuilder app)
    {
        // Logging runs first, so responses that CrewOnlyMiddleware short-circuits are still
        // logged.
        app.UseHttpLogging();
        app.UseMiddleware<CrewOnlyMiddleware>();
            
        return app;
    }
}
