namespace MelviLix.WebApi.Jwt;

public class JwtConfiguration
{
    /// <summary>
    /// Its UTF-8 bytes are the HMAC-SHA256 signing key. Null makes CreateToken throw.
    /// </summary>
    public string? Key { get; set; }

    public string? Issuer { get; set; }

    /// <summary>
    /// The audience of issued and accepted tokens; the issuer when absent.
    /// </summary>
    public string? Audience { get; set; }

    /// <summary>
    /// A form field that may carry the token instead of the Authorization header.
    /// </summary>
    public string? TokenFormField { get; set; }

    /// <summary>
    /// Token lifetime. The default is one hour.
    /// </summary>
    public int ExpiryMinutes { get; set; } = 60;
}
