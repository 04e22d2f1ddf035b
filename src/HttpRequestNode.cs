/*
 * Sends JSON-RPC 2.0 requests to the app-store backend over HTTP POST. A failed HTTP status or a
 * JSON-RPC error is thrown as an exception carrying its message.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

public class HttpRequestNode : MonoBehaviour
{
    /// <summary>
    /// One client shared by every instance and every call.
    /// </summary>
    private static readonly HttpClient httpClient = new HttpClient();

    public string _appstoreApiUrl;

    private void Awake()
    {
        // Replaces any serialized URL with the configured one on wake.
        _appstoreApiUrl = Configuration.Instance.GetConfig().AppstoreApiUrl;
    }

    public async Task<JsonRpcResponse> SendJsonRpcRequestAsync(string method, object payload)
    {
        // Each call gets a fresh Guid id; the @ only lets the anonymous member be named params.
        var request = new
        {
            jsonrpc = "2.0",
            id = Guid.NewGuid(),
            method = method,
            @params = payload,
        };

        using StringContent content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");
        using HttpResponseMessage response = await httpClient.PostAsync(_appstoreApiUrl, content);
        // The body is read first, but a failed status throws with only the code and reason phrase.
        string body = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"{method} failed with HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
        }

        using (JsonDocument document = JsonDocument.Parse(body))
        {
            // A present, non-null error member means failure even on HTTP 200; an object's message
            // is used if it has one, otherwise the raw JSON, so {"error":"busy"} gives "busy" with
            // its quotes.
            if (document.RootElement.TryGetProperty("error", out JsonElement error) && error.ValueKind != JsonValueKind.Null)
            {
                string message = error.ValueKind == JsonValueKind.Object && error.TryGetProperty("message", out JsonElement errorMessage)
                    ? errorMessage.ToString()
                    : error.GetRawText();
                throw new Exception($"{method} failed: {message}");
            }
        }

        // The body is parsed again, this time into the typed response.
        return JsonSerializer.Deserialize<JsonRpcResponse>(body);
    }
}
