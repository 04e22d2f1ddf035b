/*
 * Keeps the result's "data" member as raw JSON for later reading.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

public class JsonRpcResult
{
    [JsonPropertyName("data")]
    public JsonElement Data { get; set; }
}
