/*
 * Reads the user and role ids from the current request's claims. Each is null when there is no
 * request or no such claim.
 */
using MelviLix.WebApi.Jwt;

namespace MelviLix.WebApi.Context;

public interface IUserContext
{
    string? UserId { get; }

    string? RoleId { get; }
}

public class UserContext(IStaticContext context) : IUserContext
{
    public string? UserId => context.HttpContext?.User.FindFirst(Claiming.UserId)?.Value;

    public string? RoleId => context.HttpContext?.User.FindFirst(Claiming.RoleId)?.Value;
}
