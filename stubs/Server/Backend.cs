// Stand-in for the app's backend: JSON-RPC 2.0 over HTTP POST at /rpc and a WebSocket at /ws
// on which subscribers receive notices.
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class Backend
{
    const int MessageLimit = 64 * 1024;
    static readonly JsonDocumentOptions Strict = new() { AllowDuplicateProperties = false };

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
                request = await JsonNode.ParseAsync(context.Request.Body, documentOptions: Strict);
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
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, stopping);
        var subscriber = new Subscriber(socket);
        var buffer = new byte[4096];
        var message = new MemoryStream();
        try
        {
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, cancel.Token);
                if (result.MessageType == WebSocketMessageType.Close || message.Length + result.Count > MessageLimit)
                {
                    break;
                }

                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    if (IsSubscribe(message.ToArray()))
                    {
                        state.Subscribe(subscriber);
                    }
                    message.SetLength(0);
                }
            }

            state.Drop(subscriber);
            await subscriber.CloseAsync();
        }
        catch (Exception)
        {
            subscriber.Abort();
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
