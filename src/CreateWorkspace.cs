/*
 * Maps the JSON property "id" to Id for a created workspace.
 */
using System.Text.Json.Serialization;

public class CreateWorkspace
{
    [JsonPropertyName("id")]
    public string Id { get; set; }
}
