// Stand-in for a Cosmos DB replica, which a Direct-mode client (CosmosDbConnector) reaches over RNTBD, the
// SDK's binary protocol over TLS, at the address the front answers (see CosmosFront.cs). It answers the
// handshake and performs each document query as the gateway query on the front; anything else gets a 400.
using System.Buffers.Binary;
using System.Text;
using Microsoft.AspNetCore.Connections;

namespace StandIn;

public class CosmosReplica : ConnectionHandler
{
    public const int Port = 18083;

    private static readonly HttpClient Client = new(new SocketsHttpHandler { UseProxy = false });

    // Value sizes of the token types 0 to 14; the strings and bytes (7 to 12) have a length prefix instead, whose
    // size is given negated.
    private static readonly int[] Sizes = [1, 2, 4, 4, 8, 8, 16, -1, -2, -4, -1, -2, -4, 4, 8];

    public override async Task OnConnectedAsync(ConnectionContext connection)
    {
        var input = connection.Transport.Input.AsStream();
        var output = connection.Transport.Output.AsStream();
        var length = new byte[4];
        while (await input.ReadAtLeastAsync(length, 4, false) == 4)
        {
            var frame = new byte[BinaryPrimitives.ReadUInt32LittleEndian(length) - 4];
            await input.ReadExactlyAsync(frame);
            var (resource, operation, activity) = (BitConverter.ToUInt16(frame, 0), BitConverter.ToUInt16(frame, 2), frame[4..20]);
            var tokens = ReadTokens(frame.AsSpan(20));
            byte[] body = null;
            if (tokens.TryGetValue(2, out var present) && present[0] == 1)
            {
                await input.ReadExactlyAsync(length);
                body = new byte[BinaryPrimitives.ReadUInt32LittleEndian(length)];
                await input.ReadExactlyAsync(body);
            }

            if (resource == 0 && operation == 0)
            {
                await Answer(output, 200, activity, [Token(2, 7, SmallString("stand-in")), Token(3, 7, SmallString("1.0"))], null);
            }
            else if (resource == 3 && operation == 15)
            {
                await Query(output, activity, tokens, body);
            }
            else
            {
                var message = Encoding.UTF8.GetBytes($"{{\"message\":\"Operation {operation} on resource {resource} is not supported by the stand-in.\"}}");
                await Answer(output, 400, activity, Tokens(tokens), message);
            }
        }
    }

    // The query is asked of the front as the gateway would ask it, one page per request.
    private static async Task Query(Stream output, byte[] activity, Dictionary<ushort, byte[]> tokens, byte[] body)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{CosmosFront.Port}/dbs/{Text(tokens[21])}/colls/{Text(tokens[22])}/docs");
        request.Content = new ByteArrayContent(body) { Headers = { { "Content-Type", "application/query+json" } } };
        request.Headers.Add("x-ms-documentdb-isquery", "True");
        request.Headers.Add("x-ms-documentdb-query-enablecrosspartition", "True");
        if (tokens.TryGetValue(4, out var pageSize)) request.Headers.Add("x-ms-max-item-count", BitConverter.ToInt32(pageSize).ToString());
        if (tokens.TryGetValue(6, out var continuation)) request.Headers.Add("x-ms-continuation", Text(continuation));
        using var response = await Client.SendAsync(request);
        var answer = Tokens(tokens);
        if (response.Headers.TryGetValues("x-ms-continuation", out var next))
        {
            var value = Encoding.UTF8.GetBytes(next.Single());
            answer.Add(Token(3, 8, [.. BitConverter.GetBytes((ushort)value.Length), .. value]));
        }
        await Answer(output, (uint)response.StatusCode, activity, answer, await response.Content.ReadAsByteArrayAsync());
    }

    private static Dictionary<ushort, byte[]> ReadTokens(ReadOnlySpan<byte> data)
    {
        var tokens = new Dictionary<ushort, byte[]>();
        while (data.Length > 0)
        {
            var (id, size) = (BinaryPrimitives.ReadUInt16LittleEndian(data), Sizes[data[2]]);
            data = data[3..];
            if (size < 0)
            {
                var prefix = -size;
                size = prefix switch { 1 => data[0], 2 => BinaryPrimitives.ReadUInt16LittleEndian(data), _ => (int)BinaryPrimitives.ReadUInt32LittleEndian(data) };
                data = data[prefix..];
            }
            tokens[id] = data[..size].ToArray();
            data = data[size..];
        }
        return tokens;
    }

    // Every answer has a body and names the request it answers; its local LSN makes an error a valid replica answer
    // that the client does not retry.
    private static List<byte[]> Tokens(Dictionary<ushort, byte[]> request) => [Token(0, 0, [1]), Token(53, 2, request[77]), Token(58, 5, BitConverter.GetBytes(1L))];

    private static byte[] Token(ushort id, byte type, byte[] value) => [.. BitConverter.GetBytes(id), type, .. value];

    private static byte[] SmallString(string value) => [(byte)value.Length, .. Encoding.UTF8.GetBytes(value)];

    private static string Text(byte[] value) => Encoding.UTF8.GetString(value);

    // The length counts itself, the status, the activity id and the tokens; the body follows with its own length.
    private static async Task Answer(Stream output, uint status, byte[] activity, List<byte[]> tokens, byte[] body)
    {
        var head = tokens.SelectMany(t => t).ToArray();
        byte[] frame = [.. BitConverter.GetBytes((uint)(24 + head.Length)), .. BitConverter.GetBytes(status), .. activity, .. head];
        if (body != null) frame = [.. frame, .. BitConverter.GetBytes((uint)body.Length), .. body];
        await output.WriteAsync(frame);
        await output.FlushAsync();
    }
}
