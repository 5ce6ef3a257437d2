/*
 * Gives the current request's HttpContext through IHttpContextAccessor, null outside a request.
 */
namespace MelviLix.WebApi.Context;

public interface IStaticContext
{
    HttpContext? HttpContext { get; }
}

public class StaticContext(IHttpContextAccessor accessor) : IStaticContext
{
    public HttpContext? HttpContext => accessor.HttpContext;
}
