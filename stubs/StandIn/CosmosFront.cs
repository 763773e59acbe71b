// Front for cosmosdb-server (the Cosmos DB emulator, started by stubs/run on 127.0.0.1:18081).
namespace StandIn;

public static class CosmosFront
{
    public const int Port = 18082;

    public static Task Forward(HttpContext context) => Task.CompletedTask;
}
