/*
 * Serves an accepted WebSocket. It answers each text frame with a greeting that echoes the
 * connection id, the request trace id and the received text, and keeps going until the client
 * sends a close.
 */
using System.Net.WebSockets;
using System.Text;

namespace Jalsanix.Payments.Service.Handlers;

public class WebSocketHandler
{
    public async Task HandleWebSocketAsync(HttpContext context, WebSocket webSocket)
    {
        // Each receive reads at most 4096 bytes and is answered on its own, so a longer text
        // message gets one reply per chunk.
        var buffer = new byte[1024 * 4];

        WebSocketReceiveResult result;
        do
        {
            result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Text)
            {
                var message = Encoding.UTF8.GetString(buffer, 0, result.Count);
                var responseBytes = Encoding.UTF8.GetBytes("Hi websocket client, your ID is: " +
                                                           context.Connection.Id + ", " + context.TraceIdentifier +
                                                           ", msg: " + message);
                await webSocket.SendAsync(new ArraySegment<byte>(responseBytes), WebSocketMessageType.Text, true,
                    CancellationToken.None);
            }
        } while (!result.CloseStatus.HasValue);

        // The close status received from the client is sent back to complete the close handshake.
        await webSocket.CloseAsync(result.CloseStatus.Value, result.CloseStatusDescription, CancellationToken.None);
    }
}
