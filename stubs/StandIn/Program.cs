// The stand-in host: one ASP.NET Core app serving local stand-ins for the cloud services the library talks
// to (each file here says which). HTTPS on 127.0.0.1:5443, which also answers HTTP CONNECT, so that with
// HTTPS_PROXY pointing at it the hosts the library names in full (dev.azure.com, *.vault.azure.net,
// login.microsoftonline.com) reach it; the Cosmos DB front listens on 127.0.0.1:18082 and its replica (RNTBD over
// TLS) on 127.0.0.1:18083. Started by stubs/run.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Connections;
using StandIn;

var builder = WebApplication.CreateBuilder(args);
builder.Configuration.AddJsonFile(Path.GetFullPath("../appsettings.json"));
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.AddSignalR();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    var certificate = X509Certificate2.CreateFromPemFile("../.certs/leaf.crt", "../.certs/leaf.key");
    kestrel.Listen(IPAddress.Loopback, 5443, listen =>
    {
        listen.Use(Proxy.AnswerConnect);
        listen.UseHttps(certificate);
    });
    kestrel.Listen(IPAddress.Loopback, CosmosFront.Port);
    kestrel.Listen(IPAddress.Loopback, CosmosReplica.Port, listen => listen.UseHttps(certificate).UseConnectionHandler<CosmosReplica>());
});

var app = builder.Build();
app.MapWhen(context => context.Connection.LocalPort == CosmosFront.Port, front => front.Run(CosmosFront.Forward));
app.MapHub<ConsoleHub>("/hub");
AppConfiguration.Map(app);
Bridge.Map(app);
EventGrid.Map(app);
SignIn.Map(app);
KeyVault.Map(app);
DevOps.Map(app);
OpenAi.Map(app);
Images.Map(app);
Transcription.Map(app);
Pii.Map(app);
DocumentIntelligence.Map(app);
Search.Map(app);
app.Run();
