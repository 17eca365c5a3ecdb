using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using Xunit;

public class ServerTests
{
    [Fact(Timeout = 30000)]
    public async Task LogsClientsSavesLatestMessageAndBroadcastsAction()
    {
        var home = Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("dotnet", [AppContext.BaseDirectory + "Server.dll", "127.0.0.1", "18181", "box"]) { WorkingDirectory = home, RedirectStandardOutput = true };
        start.Environment["XDG_CONFIG_HOME"] = home + "/none";
        using var server = Process.Start(start);
        var action = home + "/\\box\\action";
        var message = home + "/\\box\\\\message";
        async Task Logged(string line)
        {
            while (await server.StandardOutput.ReadLineAsync() != line) { }
        }
        try
        {
            // actions are polled once the server listens
            File.WriteAllText(action, "");
            await Logged("Contents of WriteText.txt = ");
            var clients = new[] { new ClientWebSocket(), new ClientWebSocket() };
            foreach (var client in clients)
                await client.ConnectAsync(new Uri("ws://127.0.0.1:18181"), default);
            await Logged("Open!");
            await Logged("Open!");

            foreach (var text in new[] { "first", "second" })
                await clients[0].SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, default);
            while (!File.Exists(message) || File.ReadAllText(message) != "second")
                await Task.Delay(100);

            File.WriteAllText(action, "go");
            var buffer = new byte[100];
            foreach (var client in clients)
                Assert.Equal("go", Encoding.UTF8.GetString(buffer, 0, (await client.ReceiveAsync(buffer, default)).Count));
            while (File.Exists(action))
                await Task.Delay(100);

            clients[1].Abort();
            await Logged("Close!");
        }
        finally
        {
            server.Kill();
        }
    }
}
