// Stand-in for the app's backend: JSON-RPC 2.0 over HTTP POST at /rpc and a WebSocket at /ws
// on which subscribers receive notices.
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class Backend
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });
        var state = new BackendState(Path.Combine(AppContext.BaseDirectory, "catalogue.json"));
        builder.Services.AddSingleton(state);

        var app = builder.Build();
        app.UseWebSockets();
        app.MapPost("/rpc", (HttpContext context) => HandleRpc(context, state));
        app.Map("/ws", (HttpContext context) => HandleSocket(context, state, app.Lifetime.ApplicationStopping));
        return app;
    }

    static async Task HandleRpc(HttpContext context, BackendState state)
    {
        JsonNode id = null;
        JsonObject answer;
        try
        {
            JsonNode request;
            try
            {
                request = await JsonNode.ParseAsync(context.Request.Body);
            }
            catch (JsonException)
            {
                throw new RpcException(-32700, "parse error");
            }

            var call = request as JsonObject;
            id = call?["id"]?.DeepClone();
            string method = call?["method"]?.GetValueKind() == JsonValueKind.String ? call["method"].GetValue<string>() : null;
            if (method == null)
            {
                throw new RpcException(-32600, "invalid request");
            }

            JsonNode data = await state.Call(method, call["params"]);
            answer = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = new JsonObject { ["data"] = data } };
        }
        catch (RpcException e)
        {
            answer = Error(id, e.Code, e.Message);
        }
        catch (Exception)
        {
            answer = Error(id, -32603, "internal error");
        }

        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(answer.ToJsonString(BackendState.Json));
    }

    static JsonObject Error(JsonNode id, int code, string message)
    {
        return new JsonObject
        {
            ["jsonrpc"] = "2.0",
            ["id"] = id?.DeepClone(),
            ["error"] = new JsonObject { ["code"] = code, ["message"] = message }
        };
    }

    // Keeps the socket until it closes; a "subscribe" message registers it for notices.
    static async Task HandleSocket(HttpContext context, BackendState state, CancellationToken stopping)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }

        using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
        var subscriber = new Subscriber(socket);
        var buffer = new byte[4096];
        try
        {
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, stopping);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                if (IsSubscribe(buffer.AsSpan(0, result.Count).ToArray()))
                {
                    state.Subscribe(subscriber);
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            state.Drop(subscriber);
        }
    }

    static bool IsSubscribe(byte[] message)
    {
        try
        {
            JsonNode method = JsonNode.Parse(message)?["method"];
            return method?.GetValueKind() == JsonValueKind.String && method.GetValue<string>() == "subscribe";
        }
        catch (Exception)
        {
            return false;
        }
    }
}
