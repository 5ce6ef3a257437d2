using MelviLix.WebApi;
using MelviLix.WebApi.Jwt;
using MelviLix.WebApi.Middleware;
using MelviLix.WebApi.Utils;
using System.Security.Cryptography;
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.IdentityModel.Tokens;

class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        app.Run();
    }
}
