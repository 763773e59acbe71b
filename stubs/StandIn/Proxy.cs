// Stand-in for an HTTPS proxy: a Kestrel connection middleware that answers an HTTP CONNECT sent before TLS
// with "200 Connection Established" and lets the TLS handshake that follows reach this same server.
using System.Buffers;
using System.Text;
using Microsoft.AspNetCore.Connections;

namespace StandIn;

public static class Proxy
{
    private static readonly byte[] HeaderEnd = "\r\n\r\n"u8.ToArray();

    public static ConnectionDelegate AnswerConnect(ConnectionDelegate next) => async connection =>
    {
        var input = connection.Transport.Input;
        while (true)
        {
            var read = await input.ReadAsync();
            var buffer = read.Buffer;
            if (!buffer.IsEmpty && buffer.First.Span[0] != (byte)'C')
            {
                input.AdvanceTo(buffer.Start);
                break;
            }
            var end = buffer.ToArray().AsSpan().IndexOf(HeaderEnd);
            if (end >= 0)
            {
                input.AdvanceTo(buffer.GetPosition(end + HeaderEnd.Length));
                await connection.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                break;
            }
            input.AdvanceTo(buffer.Start, buffer.End);
            if (read.IsCompleted) return;
        }
        await next(connection);
    };
}
