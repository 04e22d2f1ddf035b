/*
 * Shapes for deserializing JSON-RPC notification messages from a websocket with System.Text.Json.
 * The envelope holds the method name and params, the params carry the subscription id and one
 * result, and the result gathers app download progress fields along with window fields such as
 * position, size and url.
 */
using System.Text.Json.Serialization;

public class JsonRpcWebsocketResponse
{
    [JsonPropertyName("jsonrpc")]
    public string JsonRpc { get; set; }

    [JsonPropertyName("method")]
    public string Method { get; set; }

    [JsonPropertyName("params")]
    public JsonRpcWebsocketParams Params { get; set; }
}

public class JsonRpcWebsocketParams
{
    [JsonPropertyName("subscription")]
    public long Subscription { get; set; }

    [JsonPropertyName("result")]
    public AppResult Result { get; set; }
}

public class AppResult
{
    [JsonPropertyName("app_id")]
    public string AppId { get; set; }

    [JsonPropertyName("app_name")]
    public string AppName { get; set; }

    /// <summary>
    /// Nullable, so a missing or null value stays null instead of reading as 0; TotalSize follows
    /// the same rule, while a missing Percentage reads as 0.
    /// </summary>
    [JsonPropertyName("downloaded")]
    public long? Downloaded { get; set; }

    [JsonPropertyName("percentage")]
    public float Percentage { get; set; }

    [JsonPropertyName("container_version")]
    public string ContainerVersion { get; set; }

    [JsonPropertyName("total_size")]
    public long? TotalSize { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("action")]
    public string Action { get; set; }

    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; }

    [JsonPropertyName("active")]
    public bool Active { get; set; }

    [JsonPropertyName("position")]
    public string Position { get; set; }

    [JsonPropertyName("coordinates")]
    public float[] Coordinates { get; set; }

    [JsonPropertyName("size")]
    public float[] Size { get; set; }

    [JsonPropertyName("content_resolution")]
    public int[] ContentResolution { get; set; }

    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("url")]
    public string Url { get; set; }
}
