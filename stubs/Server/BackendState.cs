// Stand-in for the app's backend: the catalogue, installed apps, the "Main" workspace and the
// subscribers, kept in memory while the server runs, and the JSON-RPC methods over them.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public class BackendState
{
    public static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    const long TotalSize = 48_000_000;

    readonly object gate = new();
    readonly JsonArray apps;
    readonly HashSet<string> installed = new();
    readonly List<JsonObject> workspaces = new();
    readonly List<Subscriber> subscribers = new();
    int lastSubscription;

    public BackendState(string cataloguePath)
    {
        apps = JsonNode.Parse(File.ReadAllText(cataloguePath))["apps"].AsArray();
        workspaces.Add(new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(),
            ["name"] = "Main",
            ["settings"] = null,
            ["app_states"] = new JsonObject(),
            ["windows"] = null
        });
    }

    public async Task<JsonNode> Call(string method, JsonNode args)
    {
        return method switch
        {
            "appstore_get_published_apps" => PublishedApps(),
            "app_install" => await Install(args),
            "app_update" => Update(args),
            "app_get_workspaces" => Workspaces(),
            "app_start" => Start(args),
            "app_update_workspace" => UpdateWorkspace(args),
            "app_update_state" => UpdateState(args),
            "portfolio_action" => await Relay(args),
            _ => throw new RpcException(-32601, "method not found")
        };
    }

    #region Methods

    JsonNode PublishedApps()
    {
        return new JsonObject { ["apps"] = apps.DeepClone() };
    }

    async Task<JsonNode> Install(JsonNode args)
    {
        JsonObject app = FindApp(Text(Part(args, "app"), "id"));
        string id = (string)app["id"];
        string name = (string)app["name"];
        bool done;
        lock (gate)
        {
            done = installed.Contains(id);
        }

        if (!done)
        {
            for (int percentage = 0; percentage <= 100; percentage += 20)
            {
                await Progress(id, name, percentage, "InProgress");
                await Task.Delay(150);
            }
        }
        await Progress(id, name, 100, "Completed");

        lock (gate)
        {
            installed.Add(id);
        }
        return new JsonObject { ["status"] = "installed" };
    }

    JsonNode Update(JsonNode args)
    {
        string id = (string)FindApp(Text(Part(args, "app"), "id"))["id"];
        lock (gate)
        {
            return new JsonObject { ["status"] = installed.Contains(id) ? "updated" : "not_installed" };
        }
    }

    JsonNode Workspaces()
    {
        lock (gate)
        {
            return new JsonObject { ["workspaces"] = new JsonArray(workspaces.Select(w => w.DeepClone()).ToArray()) };
        }
    }

    JsonNode Start(JsonNode args)
    {
        JsonObject call = Part(args, "app");
        lock (gate)
        {
            JsonObject state = AppState(call, "running");
            state["status"] = "running";
            return state.DeepClone();
        }
    }

    JsonNode UpdateWorkspace(JsonNode args)
    {
        JsonObject call = Part(args, "workspace");
        lock (gate)
        {
            JsonObject workspace = FindWorkspace(Text(call, "id"));
            if (call.ContainsKey("name"))
            {
                workspace["name"] = Text(call, "name");
            }
            foreach (string key in new[] { "settings", "windows" })
            {
                if (call.ContainsKey(key))
                {
                    workspace[key] = call[key]?.DeepClone();
                }
            }
            return workspace.DeepClone();
        }
    }

    // The app-state save: each window entry replaces the saved one with its id, or is added.
    JsonNode UpdateState(JsonNode args)
    {
        JsonObject call = Part(args, "app");
        JsonNode[] entries = call["settings"] switch
        {
            null => [],
            JsonArray list => list.ToArray(),
            JsonObject single => [single],
            _ => throw new RpcException(-32602, "settings must hold window entries")
        };
        if (entries.Any(e => e is not JsonObject || e["id"]?.GetValueKind() != JsonValueKind.String))
        {
            throw new RpcException(-32602, "a window entry needs a string id");
        }
        JsonArray position = WindowPosition(call["window_position"]);

        lock (gate)
        {
            JsonObject state = AppState(call, "stopped");
            JsonArray saved = state["settings"].AsArray();
            foreach (JsonNode entry in entries)
            {
                string entryId = (string)entry["id"];
                int index = saved.ToList().FindIndex(e => (string)e["id"] == entryId);
                if (index >= 0)
                {
                    saved[index] = entry.DeepClone();
                }
                else
                {
                    saved.Add(entry.DeepClone());
                }
            }
            if (position != null)
            {
                state["window_position"] = position;
            }
            return state.DeepClone();
        }
    }

    // The relay the Portfolio page calls: its params go to every subscriber as they are.
    async Task<JsonNode> Relay(JsonNode args)
    {
        if (args != null && args is not JsonObject)
        {
            throw new RpcException(-32602, "params must be an object");
        }

        return new JsonObject { ["delivered"] = await Notify("portfolio_action", args) };
    }

    #endregion

    #region Subscribers

    public void Subscribe(Subscriber subscriber)
    {
        lock (gate)
        {
            if (subscriber.Number == 0)
            {
                subscriber.Number = ++lastSubscription;
                subscribers.Add(subscriber);
            }
        }
    }

    public void Drop(Subscriber subscriber)
    {
        lock (gate)
        {
            subscribers.Remove(subscriber);
        }
    }

    Task Progress(string id, string name, int percentage, string status)
    {
        var result = new JsonObject
        {
            ["app_id"] = id,
            ["app_name"] = name,
            ["downloaded"] = TotalSize * percentage / 100,
            ["percentage"] = (float)percentage,
            ["container_version"] = "v.1.0.0",
            ["total_size"] = TotalSize,
            ["status"] = status
        };
        return Notify("download_progress", result);
    }

    // Sends the notice to every subscriber and answers how many got it; drops those that fail.
    async Task<int> Notify(string method, JsonNode result)
    {
        Subscriber[] targets;
        lock (gate)
        {
            targets = subscribers.ToArray();
        }

        bool[] sent = await Task.WhenAll(targets.Select(async subscriber =>
        {
            byte[] notice = Notice(method, subscriber.Number, result);
            if (await subscriber.SendAsync(notice))
            {
                return true;
            }
            Drop(subscriber);
            return false;
        }));
        return sent.Count(s => s);
    }

    static byte[] Notice(string method, int subscription, JsonNode result)
    {
        var notice = new JsonObject
        {
            ["jsonrpc"] = "2.0",
            ["method"] = method,
            ["params"] = result == null ? null : new JsonObject { ["subscription"] = subscription, ["result"] = result.DeepClone() }
        };
        return JsonSerializer.SerializeToUtf8Bytes(notice, Json);
    }

    #endregion

    #region Lookups

    static JsonObject Part(JsonNode args, string name)
    {
        return (args as JsonObject)?[name] as JsonObject ?? throw new RpcException(-32602, $"params need an object \"{name}\"");
    }

    static string Text(JsonObject call, string name)
    {
        JsonNode value = call[name];
        return value?.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : throw new RpcException(-32602, $"\"{name}\" must be a string");
    }

    static JsonArray WindowPosition(JsonNode value)
    {
        if (value == null)
        {
            return null;
        }
        if (value is not JsonArray list || list.Any(n => n?.GetValueKind() != JsonValueKind.Number))
        {
            throw new RpcException(-32602, "window_position must be numbers");
        }
        return (JsonArray)list.DeepClone();
    }

    JsonObject FindApp(string id)
    {
        return apps.FirstOrDefault(a => string.Equals((string)a["id"], id, StringComparison.OrdinalIgnoreCase)) as JsonObject
            ?? throw new RpcException(-32602, $"unknown app {id}");
    }

    JsonObject FindWorkspace(string id)
    {
        return workspaces.FirstOrDefault(w => string.Equals((string)w["id"], id, StringComparison.OrdinalIgnoreCase))
            ?? throw new RpcException(-32602, $"unknown workspace {id}");
    }

    // The app's state in the call's workspace, made with the given status if absent.
    JsonObject AppState(JsonObject call, string status)
    {
        string id = (string)FindApp(Text(call, "id"))["id"];
        JsonObject states = FindWorkspace(Text(call, "workspace_id"))["app_states"].AsObject();
        if (states[id] is not JsonObject state)
        {
            state = new JsonObject
            {
                ["id"] = id,
                ["status"] = status,
                ["window_position"] = new JsonArray(0, 0, 0),
                ["settings"] = new JsonArray()
            };
            states[id] = state;
        }
        return state;
    }

    #endregion
}

public class RpcException : Exception
{
    public int Code { get; }

    public RpcException(int code, string message) : base(message)
    {
        Code = code;
    }
}
