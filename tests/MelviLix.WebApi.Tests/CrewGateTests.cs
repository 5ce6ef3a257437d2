/*
 * Integration tests that send requests through the whole program via TestApp's shared factory.
 * They check the crew gate's status codes, bearer and form-field tokens, signature checking, the
 * CORS preflight, the user context and the log. Tokens come from the app's own ITokenHandler, so
 * they carry its key and issuer. Two tests append a terminal handler through an IStartupFilter, so
 * a request that passes the gate reaches code the test controls.
 */
using MelviLix.WebApi.Context;
using MelviLix.WebApi.Jwt;
using Microsoft.Extensions.Options;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging.Testing;
using Microsoft.AspNetCore.Mvc.Testing;

namespace MelviLix.WebApi.Tests;

public class CrewGateTests
{
    /// <summary>
    /// Signed with the app's configured key and issuer, so only the role decides whether the gate
    /// lets it through.
    /// </summary>
    private static string Token(string role) => TestApp.Get<ITokenHandler>().CreateToken("user-1", role);

    private static HttpRequestMessage Get(string? token)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/");
        // A null token sends no Authorization header, which the gate answers with 401.
        if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return request;
    }

    private static async Task<HttpStatusCode> GetAsync(string? token) =>
        (await TestApp.Factory.CreateClient().SendAsync(Get(token))).StatusCode;

    [Fact]
    public async Task GateAnswersByRole()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, await GetAsync(null));
        Assert.Equal(HttpStatusCode.Forbidden, await GetAsync(Token("guest")));
        // A 404 means the crew request got past the gate and found nothing answering the root
        // path.
        Assert.Equal(HttpStatusCode.NotFound, await GetAsync(Token(Claiming.CrewRole)));
    }

    [Fact]
    public async Task TokenInFormFieldPasses()
    {
        // The token travels in a form field instead of a header. A 404 shows the app read it there
        // and let the crew user past the gate.
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["access_token"] = Token(Claiming.CrewRole) });
        Assert.Equal(HttpStatusCode.NotFound, (await TestApp.Factory.CreateClient().PostAsync("/", form)).StatusCode);
    }

    [Fact]
    public async Task TokenSignedWithAnotherKeyIsRefused()
    {
        var config = TestApp.Get<IOptions<JwtConfiguration>>().Value;
        // Same issuer as the app but another key, so only the signature is wrong. The token then
        // fails validation and leaves the request unauthenticated. The gate therefore answers 401,
        // as it does with no token at all.
        var other = new TokenHandler(new JwtSecurityTokenHandler(), Options.Create(new JwtConfiguration
            { Key = "another-key-of-at-least-thirty-two-bytes", Issuer = config.Issuer }));
        Assert.Equal(HttpStatusCode.Unauthorized, await GetAsync(other.CreateToken("user-1", Claiming.CrewRole)));
    }

    [Fact]
    public async Task CorsPreflightIsAnswered()
    {
        var request = new HttpRequestMessage(HttpMethod.Options, "/");
        request.Headers.Add("Origin", "http://client.test");
        request.Headers.Add("Access-Control-Request-Method", "GET");
        var response = await TestApp.Factory.CreateClient().SendAsync(request);
        // The preflight carries no token, yet gets Access-Control-Allow-Origin set to *, the
        // answer of a policy that allows any origin.
        Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
    }

    /// <summary>
    /// The program, its log collected, with its pipeline ended after the crew gate by the given handler.
    /// </summary>
    private static WebApplicationFactory<Program> EndingWith(RequestDelegate handler) =>
        TestApp.Factory.WithWebHostBuilder(builder => builder.ConfigureServices(services =>
            services.AddFakeLogging().AddSingleton<IStartupFilter>(new EndWith(handler))));

    [Fact]
    public async Task UserContextGivesTheRequestsUser()
    {
        using var factory = EndingWith(context =>
        {
            // The handler runs only after the gate, so IUserContext reads the claims of the
            // request this handler is serving.
            var user = context.RequestServices.GetRequiredService<IUserContext>();
            return context.Response.WriteAsync($"{user.UserId} {user.RoleId}");
        });
        var response = await factory.CreateClient().SendAsync(Get(Token(Claiming.CrewRole)));
        // user-1 and crew come from the token's user id and role id claims, joined by a space.
        Assert.Equal("user-1 crew", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RequestBodyStaysOutOfTheLog()
    {
        using var factory = EndingWith(async context =>
            await context.Response.WriteAsync(await new StreamReader(context.Request.Body).ReadToEndAsync()));
        var request = Get(Token(Claiming.CrewRole));
        request.Method = HttpMethod.Post;
        request.Content = JsonContent.Create(new { password = "login-secret" });
        var response = await factory.CreateClient().SendAsync(request);
        // The echo proves the body reached the app, so the next check is about logging and not
        // about a lost body.
        Assert.Contains("login-secret", await response.Content.ReadAsStringAsync());
        // AddFakeLogging collected every entry written while the request was served; none may
        // contain the password.
        Assert.DoesNotContain(factory.Services.GetFakeLogCollector().GetSnapshot(), log => log.Message.Contains("login-secret"));
    }

    private class EndWith(RequestDelegate handler) : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            // The program's own pipeline is built first, so the handler added after it runs only
            // when the gate and earlier middleware pass the request on.
            next(app);
            app.Run(handler);
        };
    }
}
