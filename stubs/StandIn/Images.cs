// Plain stand-in for the DALL-E image generation API, a renderer that cannot run here: answers n blank PNG
// images of the asked size, as b64_json or as a url that this stand-in then serves. Needs the bearer token.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace StandIn;

public static class Images
{
    private static readonly ConcurrentDictionary<Guid, byte[]> Served = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/openai/images/generations", async (HttpContext context) =>
        {
            if (!Keys.Bearer(context, "OpenAI:Dalle:Token")) return Results.Unauthorized();
            var request = (await JsonNode.ParseAsync(context.Request.Body))!;
            var size = ((string)request["size"] ?? "1024x1024").Split('x').Select(int.Parse).ToArray();
            var data = Enumerable.Range(0, (int?)request["n"] ?? 1).Select(_ =>
            {
                // Every image is the same blank white PNG, whatever prompt, model or quality is
                // asked for.
                var png = BlankPng(size[0], size[1]);
                if ((string)request["response_format"] == "b64_json") return new JsonObject { ["b64_json"] = Convert.ToBase64String(png) };
                var id = Guid.NewGuid();
                Served[id] = png;
                return new JsonObject { ["url"] = $"https://{context.Request.Host}/openai/images/{id}.png" };
            });
            return Results.Json(new { created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), data });
        });
        app.MapGet("/openai/images/{id:guid}.png", (Guid id) =>
            Served.TryGetValue(id, out var png) ? Results.Bytes(png, "image/png") : Results.NotFound());
    }

    // A white 8-bit greyscale PNG: signature, IHDR, one zlib IDAT of filter-0 rows, IEND.
    private static byte[] BlankPng(int width, int height)
    {
        using var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        var header = new byte[13];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        Chunk(png, "IHDR", header);
        using var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
        {
            var row = Enumerable.Repeat((byte)255, width + 1).ToArray();
            row[0] = 0;
            for (var y = 0; y < height; y++) zlib.Write(row);
        }
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        var typeAndData = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var length = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
        png.Write(length);
        png.Write(typeAndData);
        var crc = 0xFFFFFFFFu;
        foreach (var b in typeAndData)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(length, ~crc);
        png.Write(length);
    }
}
