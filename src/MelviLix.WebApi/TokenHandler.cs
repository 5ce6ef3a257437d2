/*
 * Issues HMAC-SHA256-signed JWTs that carry the user and role id claims. The key, issuer, audience
 * and lifetime come from JwtConfiguration. The audience falls back to the issuer when unset, and
 * each token expires ExpiryMinutes after it is made.
 */
using MelviLix.WebApi.Jwt;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace MelviLix.WebApi;

public interface ITokenHandler
{
    /// <summary>
    /// Issues a signed token that the bearer setup accepts.
    /// </summary>
    string CreateToken(string userId, string roleId);
}

public class TokenHandler(JwtSecurityTokenHandler handler, IOptions<JwtConfiguration> options) : ITokenHandler
{
    public string CreateToken(string userId, string roleId)
    {
        var config = options.Value;
        // The UTF-8 bytes of Key are the signing key; a null Key makes GetBytes throw.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config.Key!));
        var token = new JwtSecurityToken(config.Issuer, config.Audience ?? config.Issuer,
            [new Claim(Claiming.UserId, userId), new Claim(Claiming.RoleId, roleId)],
            expires: DateTime.UtcNow.AddMinutes(config.ExpiryMinutes),
            signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
        return handler.WriteToken(token);
    }
}
