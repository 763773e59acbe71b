// A short caller of the library: configuration pointing at the stand-ins, AutoDetectIOC, then a blob and a
// table row written and read back. Run it with `stubs/run dotnet run --project example`.
using System.Text;
using Azure;
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Tables;
using LORVELOR.Guru.Framework.Base.Extensions;
using LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// Settings are read from appsettings.json in the build output folder rather than the working
// directory; its Storage:Default value is the connection string for the container created below.
var configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();
var services = new ServiceCollection();
services.AddSingleton<IConfiguration>(configuration);
services.AddSingleton(new LogOptions());
// IBlobService and ITableService<Greeting> are resolved below but registered nowhere above, so
// their registrations have to come from this call.
services.AutoDetectIOC("LORVELOR");
using var provider = services.BuildServiceProvider();

var blobs = provider.GetRequiredService<IBlobService>();
// The container is created with the Azure SDK itself before the upload, and CreateIfNotExists
// leaves an existing one alone, so reruns work.
new BlobServiceClient(configuration["Storage:Default"]).GetBlobContainerClient("example").CreateIfNotExists();
await blobs.Upload("example", "hello.txt", Encoding.UTF8.GetBytes($"Hello from the example at {DateTime.UtcNow:O}"));
Console.WriteLine($"Blob {await blobs.GetUrl("example", "hello.txt")}: {await blobs.GetText("example", "hello.txt")}");

var table = provider.GetRequiredService<ITableService<Greeting>>();
await table.InsertOrReplace(new Greeting { PartitionKey = "example", RowKey = "1", Text = "Hola" });
var row = await table.FirstOrDefault<Greeting>("example", "1");
// The row is used without a null check, so the read above has to find the row written just before
// it.
Console.WriteLine($"Row {row.PartitionKey}/{row.RowKey}: {row.Text}");

public class Greeting : ITableEntity
{
    public string PartitionKey { get; set; }
    public string RowKey { get; set; }
    public DateTimeOffset? Timestamp { get; set; }
    public ETag ETag { get; set; }
    public string Text { get; set; }
}
