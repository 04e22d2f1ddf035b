/*
 * JSON-RPC reply envelope; Id is object since ids may be strings, numbers or null.
 */
using System.Text.Json.Serialization;

public class JsonRpcResponse
{
    [JsonPropertyName("jsonrpc")]
    public string Jsonrpc { get; set; }

    [JsonPropertyName("id")]
    public object Id { get; set; }

    [JsonPropertyName("result")]
    public JsonRpcResult Result { get; set; }
}
