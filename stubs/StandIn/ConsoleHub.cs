// Stand-in for Azure SignalR: a real ASP.NET Core SignalR hub that relays each console message to the other
// connected clients.
using Microsoft.AspNetCore.SignalR;

namespace StandIn;

public class ConsoleHub : Hub
{
    public Task WriteToConsole(string message) => Clients.Others.SendAsync("WriteToConsole", message);
}
