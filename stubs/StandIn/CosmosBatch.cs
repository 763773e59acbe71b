// Part of the Cosmos DB front (see CosmosFront.cs): reads the operations of a bulk batch request and writes
// its results. Both are RecordIO streams of HybridRow rows, read and written with the HybridRow library that
// the Microsoft.Azure.Cosmos package ships, after the batch schemas embedded in its client assembly.
using Microsoft.Azure.Cosmos;
using Microsoft.Azure.Cosmos.Serialization.HybridRow;
using Microsoft.Azure.Cosmos.Serialization.HybridRow.IO;
using Microsoft.Azure.Cosmos.Serialization.HybridRow.Layouts;
using Microsoft.Azure.Cosmos.Serialization.HybridRow.RecordIO;
using Microsoft.Azure.Cosmos.Serialization.HybridRow.Schemas;

namespace StandIn;

public static class CosmosBatch
{
    public record Operation(int Type, string PartitionKey, string Id, byte[] Body, string IfMatch);

    public record Outcome(int Status, string ETag, byte[] Body);

    private static readonly Namespace Schemas = Namespace.Parse(new StreamReader(
        typeof(CosmosClient).Assembly.GetManifestResourceStream("Microsoft.Azure.Cosmos.Batch.HybridRowBatchSchemas.json")!).ReadToEnd());

    private static readonly LayoutResolver Resolver = new LayoutResolverNamespace(Schemas);

    private static readonly Layout ResultLayout = Resolver.Resolve(Schemas.Schemas.Single(s => s.Name == "BatchResult").SchemaId);

    public static async Task<List<Operation>> Read(Stream body)
    {
        var operations = new List<Operation>();
        var read = await RecordIOStream.ReadRecordIOAsync(body, (ReadOnlyMemory<byte> record) =>
        {
            var reader = new RowReader(record, HybridRowVersion.V1, Resolver);
            int type = 0;
            string partitionKey = null, id = null, ifMatch = null;
            byte[] resourceBody = null;
            while (reader.Read())
            {
                var result = reader.Path.ToString() switch
                {
                    "operationType" => reader.ReadInt32(out type),
                    "partitionKey" => reader.ReadString(out partitionKey),
                    "id" => reader.ReadString(out id),
                    "resourceBody" => reader.ReadBinary(out resourceBody),
                    "ifMatch" => reader.ReadString(out ifMatch),
                    _ => Result.Success
                };
                if (result != Result.Success) return result;
            }
            operations.Add(new Operation(type, partitionKey, id, resourceBody, ifMatch));
            return Result.Success;
        }, (ReadOnlyMemory<byte> segment) => Result.Success, new MemorySpanResizer<byte>(1024));
        if (read != Result.Success) throw new InvalidDataException($"The batch request could not be read: {read}.");
        return operations;
    }

    public static async Task Write(Stream body, List<Outcome> outcomes)
    {
        var written = await RecordIOStream.WriteRecordIOAsync(body, default, (long index, out ReadOnlyMemory<byte> buffer) =>
        {
            buffer = default;
            if (index >= outcomes.Count) return Result.Success;
            var row = new RowBuffer(1024);
            row.InitLayout(HybridRowVersion.V1, ResultLayout, Resolver);
            var result = RowWriter.WriteBuffer(ref row, outcomes[(int)index], (ref RowWriter writer, TypeArgument _, Outcome outcome) =>
            {
                var r = writer.WriteInt32("statusCode", outcome.Status);
                // The substatus is always 0 here, whereas Cosmos DB reports nonzero substatus
                // codes with many failures.
                if (r == Result.Success) r = writer.WriteInt32("subStatusCode", 0);
                if (r == Result.Success && outcome.ETag != null) r = writer.WriteString("eTag", outcome.ETag);
                if (r == Result.Success && outcome.Body != null) r = writer.WriteBinary("resourceBody", outcome.Body);
                // Every operation is charged 1.0 here, whereas Cosmos DB reports the request units
                // actually consumed.
                if (r == Result.Success) r = writer.WriteFloat64("requestCharge", 1.0);
                return r;
            });
            buffer = row.ToArray();
            return result;
        }, new MemorySpanResizer<byte>(1024));
        if (written != Result.Success) throw new InvalidDataException($"The batch answer could not be written: {written}.");
    }
}
