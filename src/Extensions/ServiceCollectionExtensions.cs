/*
 * Builds dependency-injection registrations by scanning assemblies whose names start with a given
 * prefix. First it loads DLLs from the application base directory that match the prefix and are
 * not loaded yet, then it re-reads the loaded assemblies and walks their types. Each type can get
 * several singleton registrations by convention: its own "I"-prefixed interface, plus a generic
 * Cosmos DB, search or table service when it derives from the matching base class or implements
 * ITableEntity. After the scan it can add a fixed set of framework singletons.
 */
using Azure.Data.Tables;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LORVELOR.Guru.Framework.Base.Extensions
{

    public static class ServiceCollectionExtensions
    {
        public  static void AutoDetectIOC(this IServiceCollection services, string namespaceStart, bool loadGuruFrameworkServices = true)
        {
            var assemblies =AppDomain.CurrentDomain.GetAssemblies().ToList();
            var loadedPaths = assemblies.Select(a => a.Location).ToArray();

            // Files are matched by name prefix, for example prefix "Contoso" finds
            // "Contoso.Orders.dll".
            var referencedPaths = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, $"{namespaceStart}*.dll");
            // Paths are compared ignoring case, so a loaded assembly whose path differs only in
            // letter case is not loaded a second time.
            var toLoad = referencedPaths.Where(r => !loadedPaths.Contains(r, StringComparer.InvariantCultureIgnoreCase)).ToList();
            toLoad.ForEach(path =>
            {
                try
                {
                    // A file that cannot be read or loaded as an assembly is ignored and the scan
                    // goes on without it.
                    AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(path));
                }
                catch (Exception)
                {

                }
            });

            // The list is read again so that assemblies loaded just above are included in the
            // scan.
            assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            foreach (var assembly in assemblies)
            {
                if (assembly.FullName.StartsWith(namespaceStart))
                {
                    // This call sits outside the per-type try block, so a type-loading failure
                    // here ends the whole method.
                    var types = assembly.GetTypes().ToList();
                    foreach (var type in types)
                    {
                        try
                        {
                            // Matching is by simple name only; for example, class OrderService
                            // implementing IOrderService is registered as IOrderService, while a
                            // class with no such interface gets no registration from this step.
                            var returnInterface = type.GetInterfaces().FirstOrDefault(i => i.Name == ("I" + type.Name));

                            // Types whose name contains "enumerable" or "enumerator" in any letter
                            // case are skipped before any registration, for example
                            // OrderEnumerator.
                            if (type.Name.ToLower().Contains("enumerable") || type.Name.ToLower().Contains("enumerator"))
                            {
                                Console.WriteLine("Skiping " + type.Name);
                                continue;
                            }


                            // Generic services (CosmosDbService, SearchService, TableService) are
                            // excluded here because the generic registrations below cover them.
                            if (returnInterface is not null && !type.IsGenericTypeDefinition)
                            {
                                Console.WriteLine("Registering: " + type.Name + " with interface: " + returnInterface.Name);
                                services.AddSingleton(returnInterface, type);
                            }

                            // For example, a concrete class Customer deriving from CosmosDbBase is
                            // registered as ICosmosDbService<Customer>, resolved to
                            // CosmosDbService<Customer>.
                            if (type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(CloudProviders.MicrosoftAzure.DataBases.CosmosDB.CosmosDbBase)))
                            {
                                var returnInterfaceGeneric = typeof(LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB.ICosmosDbService<>).MakeGenericType(type);
                                var returnTypeGeneric = typeof(LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB.CosmosDbService<>).MakeGenericType(type);
                                services.AddSingleton(returnInterfaceGeneric, returnTypeGeneric);
                            }


                            if (type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search.SearchBase)))
                            {
                                var returnInterfaceGeneric = typeof(LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.Search.ISearchService<>).MakeGenericType(type);
                                var returnTypeGeneric = typeof(CloudProviders.MicrosoftAzure.Cognitive.Search.SearchService<>).MakeGenericType(type);
                                services.AddSingleton(returnInterfaceGeneric, returnTypeGeneric);
                            }

                            if (type.IsClass && !type.IsAbstract)
                            {
                                // Only a directly listed ITableEntity counts, so a type
                                // implementing ITableEntity gets ITableService<T> whether or not
                                // it matched an earlier rule.
                                var shouldAddIt = type.GetInterfaces().Any(i => i == typeof(ITableEntity));
                                if (shouldAddIt)
                                {
                                    var returnInterfaceGeneric = typeof(CloudProviders.MicrosoftAzure.Storage.Tables.ITableService<>).MakeGenericType(type);
                                    var returnTypeGeneric = typeof(CloudProviders.MicrosoftAzure.Storage.Tables.TableService<>).MakeGenericType(type);
                                    services.AddSingleton(returnInterfaceGeneric, returnTypeGeneric);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error registrando servicios: " + ex.Message);
                            // After the message is printed the exception is rethrown, so one
                            // failing type stops registration of every later type and assembly.
                            throw;
                        }
                    }
                }
            }


            // These are added after the scan; if the scan already added one of these interfaces,
            // both descriptors remain and a single-service resolve returns this later one.
            if (loadGuruFrameworkServices)
            {
                services.AddSingleton<LORVELOR.Guru.Framework.Base.MelreLix.DataBridge.IGuruBridgeConnector, LORVELOR.Guru.Framework.Base.MelreLix.DataBridge.GuruBridgeConnector>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs.IBlobService, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Blobs.BlobService>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues.IQueueService, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Storage.Queues.QueueService>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger.ILogger, LORVELOR.Guru.Framework.Base.MelreLix.Genyus.Logger.Logger>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.EventGrid.IEventGridTopicServices, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.EventGrid.EventGridTopicServices>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.KeyVault.IKeyVaultCertificateService, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.KeyVault.KeyVaultCertificateService>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.ActiveDirectory.IActiveDirectoryServices, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.ActiveDirectory.ActiveDirectoryServices>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.AzureDevops.IAzureDevopsServices, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.AzureDevops.AzureDevopsServices>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.SignalR.ISignalRServices, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.SignalR.SignalRServices>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.DocumentIntelligence.IDocumentIntelligenceServices, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.DocumentIntelligence.DocumentIntelligenceServices>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT.IOpenAiGPTService, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.GPT.OpenAiGPTService>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE.IOpenAiDalleServices, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.DALLE.OpenAiDalleServices>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.Whisper.IOpenAiWhisperServices, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.OpenAI.Whisper.OpenAiWhisperServices>();
                services.AddSingleton<LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition.IPiiEntityRecognitionServices, LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.Cognitive.PiiEntityRecognition.PiiEntityRecognitionServices>();
            }
        }
    }
}
