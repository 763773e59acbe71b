using System.Threading.Channels;
using Microsoft.AspNetCore.SignalR.Client;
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

    /// <summary>
    /// The stand-ins' configuration with one key set otherwise.
    /// </summary>
    public static IConfiguration With(string key, string value) =>
        new ConfigurationBuilder().AddConfiguration(Configuration).AddInMemoryCollection([new(key, value)]).Build();

    /// <summary>
    /// A client of the stand-in SignalR hub that hands on the console messages holding the marker.
    /// </summary>
    public static async Task<(HubConnection, ChannelReader<string>)> ListenToConsole(string marker)
    {
        var messages = Channel.CreateUnbounded<string>();
        var connection = new HubConnectionBuilder().WithUrl(Configuration["SignalRHubUrl"]).Build();
        connection.On<string>("WriteToConsole", message =>
        {
            if (message.Contains(marker)) messages.Writer.TryWrite(message);
        });
        await connection.StartAsync();
        return (connection, messages.Reader);
    }
}
