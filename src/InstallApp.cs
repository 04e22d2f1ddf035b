/*
 * Serializes one app id under the JSON name "id".
 */
using System.Text.Json.Serialization;

public class InstallApp
{
    [JsonPropertyName("id")]
    public string Id { get; set; }
}
