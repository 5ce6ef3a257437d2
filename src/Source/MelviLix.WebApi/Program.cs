/*
 * Starts the web API: registers services backed by PostgreSQL, builds the app, finishes startup
 * tasks, then adds CORS and the logging and crew middleware before serving requests.
 */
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
        builder.Services.AddMelviLixWebApiWithPostgre(builder.Configuration);
        var app = builder.Build();
        // Blocks until every startup task completes, so a failing task throws here and stops
        // startup before any request is served.
        app.RunStartupTasks().GetAwaiter().GetResult();
        app.UseMelviLixOpenCORS();
        app.UseMelviLixMiddleware();
        app.Run();
    }
}
