using Microsoft.Extensions.Configuration;

namespace LORVELOR.Guru.Framework.Base.Tests;

/// <summary>
/// The configuration that points the library at the local stand-ins (stubs/appsettings.json); the tests
/// that use it run under stubs/run.
/// </summary>
public static class StandIns
{
    public static readonly IConfiguration Configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();

    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..12];
}
