using Asp.Versioning;
using MelviLix.WebApi.Caching;
using MelviLix.WebApi.Context;
using MelviLix.WebApi.Cors;
using MelviLix.WebApi.Jwt;
using MelviLix.WebApi.Job;
using MelviLix.WebApi.Sql;
using MelviLix.WebApi.Subscription;
using MelviLix.WebApi.Utils;
using Enyim.Caching.Memcached;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Text;

namespace MelviLix.WebApi;

public static class ServicesExtensions
{
    /// <summary>
    /// An IAsyncQuery registered beforehand makes this skip its own database and Memcached setup.
    /// The caller must then also supply IMemcachedCluster, because CacheManager requires it.
    /// </summary>
    public static IServiceCollection AddMelviLixWebApi(this IServiceCollection services, IConfiguration configuration,
        string connectionStringName = "SqlServer", string jwtConfigurationSectionName = "Jwt",
        string cachePolicySectionName = "CachePolicy", bool includeStorageLocator = false)
    {
        services.AddMelviLixCorsPolicy();
        services.AddHttpLogging(logging =>
        {
            // Logs every field except the request body. Response bodies of text types, JSON
            // included, are logged up to 4096 bytes.
            logging.LoggingFields = HttpLoggingFields.All & ~HttpLoggingFields.RequestBody;
            logging.MediaTypeOptions.AddText("application/json");

            logging.RequestBodyLogLimit = 4096;
            logging.ResponseBodyLogLimit = 4096;
        });

        services
            .AddApiVersioning(opt =>
            {
                // The version comes from a URL segment, and controller versions come from their
                // namespace. Requests that give no version are treated as 1.0.
                opt.DefaultApiVersion = new ApiVersion(1, 0);
                opt.AssumeDefaultVersionWhenUnspecified = true;
                opt.ReportApiVersions = true;
                opt.ApiVersionReader = new UrlSegmentApiVersionReader();
            })
            .AddMvc(opt => opt.Conventions.Add(
                new Asp.Versioning.Conventions.VersionByNamespaceConvention()));

        // This is a named client, so it must be resolved through IHttpClientFactory with the name
        // "Cloudflare".
        services.AddHttpClient("Cloudflare", (httpClient) =>
        {
            httpClient.BaseAddress = new Uri("https://www.cloudflare.com/");
        });

        // Configure JWT settings
        var jwtSection = configuration.GetSection(jwtConfigurationSectionName);
        // This is bound for IOptions consumers; the bearer setup below binds the same section
        // again on its own.
        services.Configure<JwtConfiguration>(jwtSection);

        // --- Token Services ---
        services.AddSingleton(new JwtSecurityTokenHandler { MapInboundClaims = false });
        services.AddSingleton<ITokenHandler, TokenHandler>();

        // --- Authentication Setup ---
        services.AddAuthentication("Bearer")
            .AddJwtBearer(options =>
            {
                // This delegate runs when bearer options are first built, not at registration. A
                // missing section, Key or Issuer therefore throws on first use rather than during
                // startup.
                var jwtConfig = jwtSection.Get<JwtConfiguration>()
                                ?? throw new InvalidOperationException("JWT configuration not found");

                if (string.IsNullOrWhiteSpace(jwtConfig.Key)) throw new InvalidOperationException("JWT:Key is missing.");
                if (string.IsNullOrWhiteSpace(jwtConfig.Issuer)) throw new InvalidOperationException("JWT:Issuer is missing.");

                // Keeps claim names exactly as they appear in the token, so RoleClaimType matches
                // the raw claim. The singleton handler above is set up the same way.
                options.MapInboundClaims = false;
                // Audience falls back to the issuer when unset. The signing key is the UTF-8 bytes
                // of Key.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,

                    ValidIssuer = jwtConfig.Issuer,
                    ValidAudience = jwtConfig.Audience ?? jwtConfig.Issuer,

                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtConfig.Key)),

                    RoleClaimType = Claiming.RoleId
                };

                // Optional: read the token from a form-data field
                if (!string.IsNullOrWhiteSpace(jwtConfig.TokenFormField))
                {
                    // Events are replaced only when a form field is configured; otherwise the
                    // default handlers stay in place.
                    options.Events = new JwtBearerEvents
                    {
                        OnMessageReceived = ctx =>
                        {
                            // A token found in the form takes precedence over the Authorization
                            // header. When none is set, the handler falls back to the header.
                            if (ctx.Request?.HasFormContentType == true &&
                                ctx.Request.Form.TryGetValue(jwtConfig.TokenFormField, out var tokenFromForm))
                            {
                                ctx.Token = tokenFromForm;
                            }
                            return Task.CompletedTask;
                        }
                    };
                }
            });


        // This is skipped when an IAsyncQuery already exists, as in the Postgres path; in that
        // case the connection string is not required here.
        if (services.All(x => x.ServiceType != typeof(IAsyncQuery)))
        {
            var connectionString = configuration.GetConnectionString(connectionStringName)
                                   ?? throw new InvalidOperationException("DB Connection string is not provided");
            AsyncQuery asyncQuery = new AsyncQuery(connectionString, null);
            services.AddSingleton<IAsyncQuery>(asyncQuery);

            // The hosts are read once at registration, so later changes take effect only after a
            // restart.
            string memcachedHosts = asyncQuery.MemcachedClusterHosts();

            // The key prefix matches the one in the Postgres path, so both setups address the same
            // cache keys.
            services.AddMemcached(memcachedHosts)
                .UseKeyFormatter(_ => new NamespacingKeyFormatter("MelviLix.WebApi:"))
                .UseItemFormatter(_ => new StringItemFormatter());
        }

        // Register security log service
        services.AddSingleton<ISecurityLog, SecurityLog>();

        // Register bot log service
        services.AddSingleton<IBotLog, BotLog>();

        #region Cache

        services.AddMemoryCache();
        // Read once here. It is null when the section is absent and is passed to CacheManager as
        // it is.
        CachePolicySettings? cachePolicySettings =
            configuration.GetSection(cachePolicySectionName).Get<CachePolicySettings>();

        // TryAdd keeps any ICacheManager registered earlier.
        services.TryAddSingleton<ICacheManager>(sp =>
            new CacheManager(
                sp.GetRequiredService<IMemoryCache>(),
                sp.GetRequiredService<IMemcachedCluster>(),
                cachePolicySettings)
        );

        #endregion Cache

        #region Database

        // Binds the whole ConnectionStrings section, not just the entry named by
        // connectionStringName.
        services.Configure<DatabaseConfig>(configuration.GetSection("ConnectionStrings"));

        #endregion

        #region Context

        // The accessor can be a singleton because it resolves the current request per async flow.
        // UserContext is scoped, so each request gets its own instance.
        services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        services.AddSingleton<IStaticContext, StaticContext>();
        services.AddScoped<IUserContext, UserContext>();

        #endregion

        #region Subscription services

        services.AddSubscription();

        #endregion

        #region Job Background Worker

        // JobService is a hosted service and lives as long as the app, so what it consumes must
        // not be scoped.
        services.AddSingleton<JobChannel>();
        services.AddSingleton<JobRunner>();
        services.AddHostedService<JobService>();

        #endregion Job Background Worker

        // Off by default; the Postgres path passes false explicitly.
        if (includeStorageLocator)
        {
            services.AddStorageLocator();
        }

        return services;
    }

    /// <summary>
    /// Registers MelviLix WebApi services configured to use a PostgreSQL database.
    /// 
    /// <para>This method adds:</para>
    /// <list type="bullet">
    ///   <item><description><b>PostgresAsyncQuery</b> — registered as a singleton <c>IAsyncQuery</c> implementation.</description></item>
    ///   <item><description><b>Memcached integration</b> — configures key and item formatters and connects the app to the
    ///   Memcached cluster hosts reported by the query service.</description></item>
    ///   <item><description><b>All other defaults</b> — forwarded to the shared AddMelviLixWebApi configuration (JWT, logging,
    ///   cache, context, subscription and background job services).</description></item>
    /// </list>
    /// 
    /// <para>This method expects a connection string in configuration at <paramref name="connectionStringName"/> and uses
    /// the JWT configuration from <paramref name="jwtConfigurationSectionName"/> and cache policy from
    /// <paramref name="cachePolicySectionName"/>. If the connection string is missing, an <see cref="InvalidOperationException"/>
    /// is thrown.</para>
    /// 
    /// <para>Example (appsettings.json):</para>
    /// <code language="json">
    /// {
    ///   "ConnectionStrings": {
    ///     "SqlServer": "Host=db;Port=5432;Database=mydb;Username=myuser;Password=mypassword"
    ///   },
    ///   "Jwt": { ... },
    ///   "CachePolicy": { ... }
    /// }
    /// </code>
    /// 
    /// <para>Usage:</para>
    /// <code language="csharp">
    /// builder.Services.AddMelviLixWebApiWithPostgre(builder.Configuration);
    /// </code>
    /// </summary>
    /// <param name="services">The service collection to add MelviLix services to.</param>
    /// <param name="configuration">Application configuration used to discover connection strings, JWT settings and cache policy.</param>
    /// <param name="connectionStringName">Name of the connection string to use (defaults to "SqlServer" for compatibility).</param>
    /// <param name="jwtConfigurationSectionName">Section used for JWT config (defaults to "Jwt").</param>
    /// <param name="cachePolicySectionName">Section used for cache policy settings (defaults to "CachePolicy").</param>
    /// <returns>The mutated <see cref="IServiceCollection"/> so calls can be chained.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the required connection string is missing from configuration.</exception>
    public static IServiceCollection AddMelviLixWebApiWithPostgre(
        this IServiceCollection services,
        IConfiguration configuration,
        string connectionStringName = "SqlServer",
        string jwtConfigurationSectionName = "Jwt",
        string cachePolicySectionName = "CachePolicy")
    {
        // Fails during registration and names the missing entry.
        var connectionString = configuration.GetConnectionString(connectionStringName)
                               ?? throw new InvalidOperationException($"Missing connection string '{connectionStringName}' in configuration.");

        // Register PostgreSQL query service
        var postgresAsyncQuery = new PostgresAsyncQuery(connectionString);
        // Registered before AddMelviLixWebApi, so that method finds an IAsyncQuery and skips its
        // SQL Server registration and a second Memcached setup.
        services.AddSingleton<IAsyncQuery>(postgresAsyncQuery);

        string memcachedHosts = postgresAsyncQuery.MemcachedClusterHosts();
        services.AddMemcached(memcachedHosts)
            .UseKeyFormatter(_ => new NamespacingKeyFormatter("MelviLix.WebApi:"))
            .UseItemFormatter(_ => new StringItemFormatter());

        // connectionStringName is forwarded but not used there, because an IAsyncQuery is already
        // registered.
        services.AddMelviLixWebApi(
            configuration: configuration,
            connectionStringName: connectionStringName,
            jwtConfigurationSectionName: jwtConfigurationSectionName,
            cachePolicySectionName: cachePolicySectionName,
            includeStorageLocator: false);

        return services;
    }

    /// <summary>
    /// Registers a startup task into the service container.
    /// A startup task is a delegate executed during application startup, allowing initialization
    /// logic to run before the application begins serving requests.
    /// 
    /// Startup tasks are resolved via <see cref="IServiceProvider"/> and are useful for:
    /// - Database initialization or validation
    /// - Cache warm-up
    /// - External service readiness checks
    /// - One-time configuration or setup
    /// 
    /// Example usage:
    /// services.AddStartupTask(async serviceProvider =>
    /// {
    ///     // e.g. ensure database is reachable
    ///     await EnsureDatabaseAsync();
    /// });
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="startupTaskAction">
    /// A delegate that receives the <see cref="IServiceProvider"/> and performs startup logic asynchronously.
    /// </param>
    /// <returns>The same <see cref="IServiceCollection"/> instance for chaining.</returns>
    public static IServiceCollection AddStartupTask(
        this IServiceCollection services,
        Func<IServiceProvider, Task> startupTaskAction)
        => services.AddTransient<IStartupTask>(sp => new StartupTask(startupTaskAction));


    /// <summary>
    /// Registers all MelviLix Web API services into the <see cref="WebApplicationBuilder"/> container.
    /// 
    /// <para>When called on a <see cref="WebApplicationBuilder"/> instance (e.g. <c>var builder = WebApplication.CreateBuilder(args);</c>),
    /// this wrapper invokes <see cref="AddMelviLixWebApi(IServiceCollection, IConfiguration, string, string, string, bool)"/> with the supplied configuration.</para>
    /// 
    /// <para><b>What this does (high level):</b></para>
    /// <list type="bullet">
    ///   <item><description>Registers an async database service (<c>AsyncQuery</c>) unless one is already registered; the connection string is required.</description></item>
    ///   <item><description>Configures Memcached integration using the hosts reported by the `AsyncQuery` service.</description></item>
    ///   <item><description>Registers secure logging and bot log services as singletons.</description></item>
    ///   <item><description>Adds HTTP logging, API versioning, HTTP client factory entries, and JWT authentication wiring using the configuration.</description></item>
    ///   <item><description>Configures in-memory and cache manager services, database configuration binding, context accessors, and subscription services.</description></item>
    ///   <item><description>Registers the background job runtime: <c>JobChannel</c>, <c>JobRunner</c> and a hosted <c>JobService</c>.</description></item>
    /// </list>
    /// 
    /// <para>Use this when your application uses the minimal hosting model and you want a single-call registration of the MelviLix WebApi other services.</para>
    /// </summary>
    /// <param name="builder">The <see cref="WebApplicationBuilder"/> used to configure the application.</param>
    /// <returns>The same <see cref="WebApplicationBuilder"/> instance for fluent chaining.</returns>
    public static WebApplicationBuilder AddMelviLixWebApi(this WebApplicationBuilder builder)
    {
        builder.Services.AddMelviLixWebApi(builder.Configuration);
        return builder;
    }


    /// <summary>
    /// Runs all registered startup tasks asynchronously after the host has been built.
    /// 
    /// Startup tasks are resolved from the DI container and executed in parallel using
    /// <see cref="Task.WhenAll"/>. Each task receives the application's root
    /// <see cref="IServiceProvider"/>, allowing access to services without requiring
    /// constructor injection.
    /// 
    /// This method is typically called immediately after <c>host.Build()</c>.
    /// If any startup task throws an exception, the returned task faults.
    /// </summary>
    /// <param name="host">The application host containing registered startup tasks.</param>
    /// <returns>A task that completes when all startup tasks have finished.</returns>
    public static Task RunStartupTasks(this IHost host)
    {
        // Startup tasks are transient, so each call creates fresh StartupTask instances, in
        // registration order.
        var tasks = host.Services.GetServices<IStartupTask>();
        // All tasks start at once with no ordering between them. They receive the root provider,
        // so scoped services need a scope that the task creates itself.
        return Task.WhenAll(tasks.Select(t => t.ExecuteAsync(host.Services)));
    }
}
