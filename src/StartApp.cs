/*
 * Carries an app id and a workspace id, the latter as "workspace_id".
 */
using System.Text.Json.Serialization;

public class StartApp
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("workspace_id")]
    public string WorkspaceId { get; set; }
}
