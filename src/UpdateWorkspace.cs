/*
 * Workspace fields for serialization; Settings and Windows are typed object, so System.Text.Json
 * writes whatever runtime value they hold.
 */
using System.Text.Json.Serialization;

public class UpdateWorkspace
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("settings")]
    public object Settings { get; set; }

    [JsonPropertyName("windows")]
    public object Windows { get; set; }
}
