// Stand-in for the bridges' hub (a server that commands the bridges): the ASP.NET SignalR 2 wire protocol for one
// hub over long polling and WebSockets. Ping answers the caller with ResponsePing; NotifyBridgeProgress and
// NotifyBridgeReport are printed and kept (GET /bridge/notifications); POST /bridge/requests sends a bridge
// request (BridgeRequestInit) to every connected bridge.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

static class BridgeHub
{
    private static readonly ConcurrentDictionary<string, BridgeConnection> Connections = new();
    private static readonly ConcurrentQueue<JsonObject> Notifications = new();
    private static long _cursor;

    public static void Map(WebApplication app, Func<HttpContext, bool> authorized)
    {
        app.UseWebSockets();
        app.Map("/signalr/{action}", async (HttpContext context, string action) =>
        {
            if (!authorized(context))
                return Results.Unauthorized();
            var query = context.Request.Query;
            // Any hub name is accepted and only echoed back in client calls, whereas an ASP.NET
            // SignalR 2 server refuses a hub it does not know.
            var hub = (string)JsonNode.Parse(query["connectionData"].FirstOrDefault() ?? "[{}]")?[0]?["Name"] ?? "";
            if (action == "negotiate")
            {
                var token = Guid.NewGuid().ToString("N");
                Connections[token] = new BridgeConnection(hub, query["clientId"]);
                return Results.Json(new JsonObject
                {
                    ["Url"] = "/signalr", ["ConnectionToken"] = token, ["ConnectionId"] = token, ["KeepAliveTimeout"] = null,
                    ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0, ["TryWebSockets"] = true,
                    ["ProtocolVersion"] = query["clientProtocol"].ToString(), ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
                });
            }
            // A token that this process did not hand out (the stand-in restarted) is taken up again.
            var connectionToken = query["connectionToken"].ToString();
            var connection = Connections.GetOrAdd(connectionToken, _ => new BridgeConnection(hub, query["clientId"]));
            switch (action)
            {
                case "connect" or "reconnect" when context.WebSockets.IsWebSocketRequest:
                    await RunWebSocket(connection, await context.WebSockets.AcceptWebSocketAsync(), action == "connect");
                    Connections.TryRemove(connectionToken, out _);
                    return Results.Empty;
                case "connect":
                    return Results.Text(Envelope(new JsonArray(), true));
                case "reconnect" or "poll":
                    return Results.Text(await Poll(connection, context.RequestAborted));
                case "start":
                    return Results.Text("{\"Response\":\"started\"}");
                case "ping":
                    return Results.Text("{\"Response\":\"pong\"}");
                case "send":
                    return Results.Text(Invoke(connection, (await context.Request.ReadFormAsync())["data"]).ToJsonString());
                case "abort":
                    Connections.TryRemove(connectionToken, out _);
                    connection.Aborted.Cancel();
                    return Results.Empty;
                default:
                    return Results.NotFound();
            }
        });
        app.MapGet("/bridge/notifications", () => Results.Json(Notifications.ToArray()));
        app.MapPost("/bridge/requests", async (HttpContext context) =>
        {
            var request = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync())!;
            var arguments = new JsonArray(new[] { "rId", "bId", "patientId", "patientNo", "firstName", "lastName", "dateOfBirth" }
                .Select(name => request[name]?.DeepClone()).ToArray());
            foreach (var connection in Connections.Values)
                connection.Send(new JsonObject { ["H"] = connection.Hub, ["M"] = "BridgeRequestInit", ["A"] = arguments.DeepClone() });
            return Results.Json(new { Bridges = Connections.Count });
        });
    }

    private static string Envelope(JsonArray messages, bool init = false)
    {
        var envelope = new JsonObject { ["C"] = Interlocked.Increment(ref _cursor).ToString(), ["M"] = messages };
        if (init) envelope["S"] = 1;
        return envelope.ToJsonString();
    }

    private static async Task<string> Poll(BridgeConnection connection, CancellationToken aborted)
    {
        var messages = new JsonArray();
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(aborted, connection.Aborted.Token);
        // A poll is answered after at most 20 seconds even when no messages are waiting. That is
        // sooner than the ConnectionTimeout it announces, which a SignalR 2 server uses to hold a
        // poll open.
        timeout.CancelAfter(TimeSpan.FromSeconds(20));
        try
        {
            messages.Add(await connection.Messages.Reader.ReadAsync(timeout.Token));
            while (connection.Messages.Reader.TryRead(out var message)) messages.Add(message);
        }
        catch (OperationCanceledException)
        {
        }
        return Envelope(messages);
    }

    private static async Task RunWebSocket(BridgeConnection connection, WebSocket socket, bool init)
    {
        async Task Send(string text) => await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
        await Send(Envelope(new JsonArray(), init));
        using var closed = new CancellationTokenSource();
        connection.Aborted.Token.Register(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "aborted", CancellationToken.None));
        var sending = Task.Run(async () =>
        {
            while (!closed.IsCancellationRequested)
                await Send(Envelope(new JsonArray(await connection.Messages.Reader.ReadAsync(closed.Token))));
        });
        var buffer = new byte[64 * 1024];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var text = new StringBuilder();
                WebSocketReceiveResult received;
                do
                {
                    received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    text.Append(Encoding.UTF8.GetString(buffer, 0, received.Count));
                } while (!received.EndOfMessage);
                if (received.MessageType == WebSocketMessageType.Close) break;
                await Send(Invoke(connection, text.ToString()).ToJsonString());
            }
        }
        catch (WebSocketException)
        {
        }
        closed.Cancel();
        await sending.ContinueWith(_ => { });
    }

    private static JsonObject Invoke(BridgeConnection connection, string data)
    {
        var invocation = JsonNode.Parse(data)!;
        var method = (string)invocation["M"];
        var arguments = invocation["A"]!.AsArray();
        var result = new JsonObject { ["I"] = invocation["I"]?.ToString() };
        switch (method)
        {
            case "Ping":
                connection.Send(new JsonObject { ["H"] = connection.Hub, ["M"] = "ResponsePing", ["A"] = new JsonArray("pong " + DateTime.UtcNow.ToString("o")) });
                break;
            case "NotifyBridgeProgress" or "NotifyBridgeReport":
                var notification = new JsonObject { ["Method"] = method, ["ClientId"] = connection.ClientId, ["Arguments"] = arguments.DeepClone() };
                Console.WriteLine(notification.ToJsonString());
                Notifications.Enqueue(notification);
                break;
            default:
                result["E"] = $"'{method}' method could not be resolved.";
                break;
        }
        return result;
    }
}

class BridgeConnection(string hub, string clientId)
{
    public string Hub { get; } = hub;
    public string ClientId { get; } = clientId;
    public Channel<JsonObject> Messages { get; } = Channel.CreateUnbounded<JsonObject>();
    public CancellationTokenSource Aborted { get; } = new();

    public void Send(JsonObject message) => Messages.Writer.TryWrite(message);
}
