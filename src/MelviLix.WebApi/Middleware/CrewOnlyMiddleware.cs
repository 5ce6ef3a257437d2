using MelviLix.WebApi.Jwt;

namespace MelviLix.WebApi.Middleware;

/// <summary>
/// Lets only authenticated crew users through: 401 without a user, 403 for another role.
/// </summary>
public class CrewOnlyMiddleware(RequestDelegate next)
{
    public Task InvokeAsync(HttpContext context)
    {
        // A null identity counts as unauthenticated.
        if (context.User.Identity?.IsAuthenticated != true)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return Task.CompletedTask;
        }

        // The role is checked only after authentication, so anonymous requests get 401 rather than
        // 403.
        if (!context.User.IsInRole(Claiming.CrewRole))
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return Task.CompletedTask;
        }

        return next(context);
    }
}
