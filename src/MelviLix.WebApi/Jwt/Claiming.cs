namespace MelviLix.WebApi.Jwt;

public static class Claiming
{
    /// <summary>
    /// Claim types that TokenHandler writes and UserContext reads.
    /// </summary>
    public const string UserId = "user_id";

    public const string RoleId = "role_id";

    /// <summary>
    /// The <see cref="RoleId"/> value of crew users.
    /// </summary>
    public const string CrewRole = "crew";
}
