// Shared checks of the stand-ins: the keys and tokens they expect are the ones stubs/appsettings.json gives
// the library.
namespace StandIn;

public static class Keys
{
    public static string Setting(HttpContext context, string key) =>
        context.RequestServices.GetRequiredService<IConfiguration>()[key];

    public static bool Header(HttpContext context, string header, string configurationKey) =>
        context.Request.Headers[header].ToString() == Setting(context, configurationKey);

    public static bool Bearer(HttpContext context, string configurationKey) =>
        context.Request.Headers.Authorization.ToString() == "Bearer " + Setting(context, configurationKey);
}
