/*
 * Sends data through the bridge connector, the Genyus logger, a console logger provider, SignalR
 * and Event Grid, then reads it back to check what arrived. Unique addresses, topics and a Guid
 * marker keep each test's traffic apart. Every wait on the hub is bounded by Wait.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Azure;
using Azure.Messaging.EventGrid;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.EventGrid;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.SignalR;
using LORVELOR.Guru.Framework.Base.MelreLix.DataBridge;
using LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger;
using LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger.Console;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace LORVELOR.Guru.Framework.Base.Tests;

public class MessagingTests
{
    private static readonly IConfiguration Configuration = StandIns.Configuration;
    /// <summary>
    /// Fifteen seconds bounds each wait for a hub message, so a lost message fails the test instead
    /// of hanging it.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    [Fact]
    public async Task Bridge_SendThenReceiveThePackage()
    {
        var bridge = new GuruBridgeConnector(Configuration);
        // Send returns the package id, which the receiver at AddressTo then uses to fetch the
        // serialized object.
        var id = await bridge.Send(new { Name = "Ana", Age = 30 },
            new DxBSendEndpointParam { AccessKey = "key", Address = "sender", AddressTo = "receiver", OtherHeaders = { { "Description", "a person" } } });

        var package = await bridge.Receive(id, new DxBReceiveEndpointParam { AccessKey = "key", Address = "receiver" });
        Assert.Equal("{\"Name\":\"Ana\",\"Age\":30}", package.ContentString);
        // The receiver sees the sender's Address under the Address-From metadata key.
        Assert.Equal("sender", Assert.Single(package.Metadata["Address-From"]));
        // An unknown id makes Receive throw exactly Exception, not a subtype.
        await Assert.ThrowsAsync<Exception>(() => bridge.Receive(Guid.NewGuid(), new DxBReceiveEndpointParam { Address = "receiver" }));
    }

    [Fact]
    public async Task Logger_EntriesReachTheBridge()
    {
        // A unique LogServerAddress means the packages listed later are only this test's two
        // entries, so Single finds each one.
        var options = new LogOptions { Logger = "tests", Address = "app", AddressAccessKey = "key", LogServerAddress = StandIns.Unique("logs"), Tenant = Guid.NewGuid() };
        var bridge = new GuruBridgeConnector(Configuration);
        MelreLix.Genyus.Logger.ILogger logger = new Logger(options, bridge, Configuration);
        await logger.LogInfo("started", new Dictionary<string, string> { { "Step", "1" } });
        await logger.LogError("failed", new Exception("outer", new InvalidOperationException("inner")));

        using var http = new HttpClient { BaseAddress = new Uri(Configuration["GuruBridgeEndpoint"]) };
        http.DefaultRequestHeaders.Add("Address", options.LogServerAddress);
        var entries = new List<JsonNode>();
        // The bridge endpoint lists the pending package ids for the address in the Address header;
        // each is then received and parsed as a log entry.
        foreach (var id in await http.GetFromJsonAsync<List<Guid>>("/Receive/Packages"))
        {
            entries.Add(JsonNode.Parse((await bridge.Receive(id, new DxBReceiveEndpointParam { Address = options.LogServerAddress })).ContentString));
        }
        // Entries are told apart by Level, 2 for the info entry and 4 for the error.
        var info = entries.Single(e => (int)e["Level"] == 2);
        var error = entries.Single(e => (int)e["Level"] == 4);
        // ApplicationData holds the caller's dictionary plus ApplicationId taken from
        // configuration.
        Assert.Equal(("started", "1", Configuration["Application:Id"]), ((string)info["Message"], (string)info["ApplicationData"]["Step"], (string)info["ApplicationData"]["ApplicationId"]));
        Assert.Equal(("failed", "tests"), ((string)error["Message"], (string)error["Logger"]));
        Assert.Contains("Message: outer", (string)error["Exception"]);
        // The exception text carries the outer message and numbers each inner exception.
        Assert.Contains("Inner Exception 1: inner", (string)error["Exception"]);
    }

    [Fact]
    public async Task WebConsoleLogger_EntriesReachTheHub()
    {
        var marker = Guid.NewGuid().ToString();
        // The listener is connected before anything is logged, and disposing it at the end closes
        // the hub connection.
        var (listener, messages) = await StandIns.ListenToConsole(marker);
        await using var _ = listener;
        using var factory = LoggerFactory.Create(logging => logging.AddProvider(new WebConsoleLoggerProvider(new SignalRServices(Configuration))));

        // The template is rendered, so Message holds the substituted text, while EventId and
        // EventName come from the two parts of the event id.
        factory.CreateLogger("Tests").LogWarning(new EventId(7, "Disk"), "Disk {Percent}% full {Marker}", 91, marker);

        var entry = JsonNode.Parse(await messages.ReadAsync().AsTask().WaitAsync(Wait));
        Assert.Equal(("Warning", 7, "Disk", $"Disk 91% full {marker}"), ((string)entry["Level"], (int)entry["EventId"], (string)entry["EventName"], (string)entry["Message"]));
    }

    [Fact]
    public async Task SignalR_SendsStringAndArrayMessages()
    {
        var marker = Guid.NewGuid().ToString();
        var (listener, messages) = await StandIns.ListenToConsole(marker);
        await using var _ = listener;
        ISignalRServices signalR = new SignalRServices(Configuration);

        await signalR.SendMessage("WriteToConsole", "text " + marker);
        // A string and a one-element object array both arrive as a single string argument, in send
        // order.
        await signalR.SendMessage("WriteToConsole", new object[] { "array " + marker });

        Assert.Equal("text " + marker, await messages.ReadAsync().AsTask().WaitAsync(Wait));
        Assert.Equal("array " + marker, await messages.ReadAsync().AsTask().WaitAsync(Wait));
    }

    [Fact]
    public async Task EventGrid_SendsEventsWithTheKey()
    {
        // Putting a unique topic name in the endpoint path makes the later GET return only this
        // test's events.
        var endpoint = Configuration["EventGrid:Topic:Endpoint"].Replace("/guru/", $"/{StandIns.Unique("topic")}/");
        IEventGridTopicServices topic = new EventGridTopicServices(endpoint, Configuration["EventGrid:Topic:Key"]);
        await topic.SendMessage(new EventGridEvent("orders/1", "Guru.OrderPlaced", "1.0", new { Order = 1 }));
        await topic.SendMessages([new EventGridEvent("orders/2", "Guru.OrderPlaced", "1.0", new { Order = 2 }), new EventGridEvent("orders/3", "Guru.OrderPlaced", "1.0", new { Order = 3 })]);

        using var http = new HttpClient();
        var events = await http.GetFromJsonAsync<JsonArray>(endpoint);
        // Single and batched sends arrive in send order, with their data kept as given.
        Assert.Equal(new[] { 1, 2, 3 }, events.Select(e => (int)e["data"]["Order"]));
        Assert.Equal("orders/1", (string)events[0]["subject"]);

        var wrongKey = new EventGridTopicServices(endpoint, "wrong");
        Assert.Equal(401, (await Assert.ThrowsAsync<RequestFailedException>(() => wrongKey.SendMessage(new EventGridEvent("x", "y", "1.0", 1)))).Status);
        // A wrong key gets 401 and adds nothing: the count stays at 3.
        Assert.Equal(3, (await http.GetFromJsonAsync<JsonArray>(endpoint)).Count);
    }
}
