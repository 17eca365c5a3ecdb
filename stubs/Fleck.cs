// Stand-in for the Fleck WebSocket library (not served here): the members Server.cs calls.
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;

namespace Fleck;

public interface IWebSocketConnection
{
    Action OnOpen { get; set; }
    Action OnClose { get; set; }
    Action<string> OnMessage { get; set; }
    Task Send(string message);
}

public class WebSocketServer(string location)
{
    public async void Start(Action<IWebSocketConnection> config)
    {
        var uri = new Uri(location);
        var listener = new TcpListener(IPAddress.Parse(uri.Host), uri.Port);
        listener.Start();
        while (true)
            _ = new WebSocketConnection().Serve(await listener.AcceptTcpClientAsync(), config);
    }
}

class WebSocketConnection : IWebSocketConnection
{
    public Action OnOpen { get; set; }
    public Action OnClose { get; set; }
    public Action<string> OnMessage { get; set; }
    WebSocket socket;

    public Task Send(string message) => socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, default);

    public async Task Serve(TcpClient client, Action<IWebSocketConnection> config)
    {
        using var stream = client.GetStream();
        var reader = new StreamReader(stream);
        string line, key = null;
        while ((line = await reader.ReadLineAsync()) != "")
            if (line.ToLower().StartsWith("sec-websocket-key:"))
                key = line[18..].Trim();
        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: "
            + Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"))) + "\r\n\r\n"));
        socket = WebSocket.CreateFromStream(stream, true, null, TimeSpan.Zero);
        config(this);
        OnOpen();
        var buffer = new byte[4096];
        var message = new MemoryStream();
        try
        {
            WebSocketReceiveResult result;
            while ((result = await socket.ReceiveAsync(buffer, default)).MessageType != WebSocketMessageType.Close)
            {
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                OnMessage(Encoding.UTF8.GetString(message.ToArray()));
                message.SetLength(0);
            }
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);
        }
        catch (WebSocketException)
        {
            // a dropped client
        }
        OnClose();
    }
}
