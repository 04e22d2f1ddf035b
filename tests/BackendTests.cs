// Rules of the backend stand-in (stubs/Server) that the client's jobs don't already cover.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Tests;

public class BackendTests
{
    [Fact]
    public async Task WindowEntriesAreMergedById()
    {
        await WithBackend(async http =>
        {
            string appId = (await Data(http, "appstore_get_published_apps", null)).GetProperty("apps")[0].GetProperty("id").GetString();
            string workspaceId = (await Data(http, "app_get_workspaces", null)).GetProperty("workspaces")[0].GetProperty("id").GetString();

            async Task Save(string id, string name)
            {
                var entry = new { id, props = new { status = 0, appid = appId, name } };
                await Data(http, "app_update_state", new { app = new { id = appId, workspace_id = workspaceId, settings = new[] { entry } } });
            }
            await Save("11111111-1111-1111-1111-111111111111", "first");
            await Save("11111111-1111-1111-1111-111111111111", "second");
            await Save("22222222-2222-2222-2222-222222222222", "other");

            JsonElement workspace = (await Data(http, "app_get_workspaces", null)).GetProperty("workspaces")[0];
            JsonElement settings = workspace.GetProperty("app_states").GetProperty(appId).GetProperty("settings");
            Assert.Equal(2, settings.GetArrayLength());
            Assert.Equal("11111111-1111-1111-1111-111111111111", settings[0].GetProperty("id").GetString());
            Assert.Equal("second", settings[0].GetProperty("props").GetProperty("name").GetString());
            Assert.Equal("other", settings[1].GetProperty("props").GetProperty("name").GetString());
        });
    }

    [Fact]
    public async Task BadCallsGiveErrors()
    {
        await WithBackend(async http =>
        {
            Assert.Equal(-32601, (await Call(http, "no_such_method", null)).GetProperty("error").GetProperty("code").GetInt32());
            var unknownApp = new { app = new { id = Guid.NewGuid().ToString() } };
            Assert.Equal(-32602, (await Call(http, "app_install", unknownApp)).GetProperty("error").GetProperty("code").GetInt32());
            Assert.Equal(-32602, (await Call(http, "app_install", null)).GetProperty("error").GetProperty("code").GetInt32());
        });
    }

    static async Task WithBackend(Func<HttpClient, Task> test)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var app = Backend.Build(new[] { "--urls", $"http://127.0.0.1:{port}" });
        await app.StartAsync();
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            await test(http);
        }
        finally
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }
    }

    static async Task<JsonElement> Call(HttpClient http, string method, object parameters)
    {
        string body = JsonSerializer.Serialize(new { jsonrpc = "2.0", id = 1, method, @params = parameters });
        using var response = await http.PostAsync("rpc", new StringContent(body, Encoding.UTF8, "application/json"));
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    static async Task<JsonElement> Data(HttpClient http, string method, object parameters)
    {
        return (await Call(http, method, parameters)).GetProperty("result").GetProperty("data");
    }
}
