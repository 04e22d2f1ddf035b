/*
 * Declares JSON request and response shapes for workspaces and apps, where each payload class
 * wraps one object under a "workspace" or "app" key. Workspace.GetWorkspaces turns a parsed
 * response into a list of Workspace, each holding its apps keyed by string.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System;
public class CreateWorkspacePayload
{
	[JsonPropertyName("workspace")]
	public CreateWorkspace Workspace { get; set; }
}

public class GetWorkspacePayload
{
	[JsonPropertyName("workspace")]
	public GetWorkspace Workspace { get; set; }
}

public class GetWorkspace
{
	[JsonPropertyName("traceparent")]
	public string Traceparent { get; set; }
}

public class InstallAppPayload
{
	[JsonPropertyName("app")]
	public InstallApp App { get; set; }
}

public class ResumeAppPayload
{
	[JsonPropertyName("app")]
	public ResumeApp App { get; set; }
}

public class StartAppPayload
{
	[JsonPropertyName("app")]
	public StartApp App { get; set; }
}

public class StopAppPayload
{
	[JsonPropertyName("app")]
	public StopApp App { get; set; }
}

public class SuspendAppPayload
{
	[JsonPropertyName("app")]
	public SuspendApp App { get; set; }
}

public class UpdateAppPayload
{
	[JsonPropertyName("app")]
	public UpdateApp App { get; set; }
}

public class UpdateAppStatePayload
{
	[JsonPropertyName("app")]
	public UpdateAppState App { get; set; }
}

public class UpdateAppState
{
	[JsonPropertyName("id")]
	public string Id { get; set; }

	[JsonPropertyName("workspace_id")]
	public string WorkspaceId { get; set; }

	[JsonPropertyName("window_position")]
	public float[] WindowPosition { get; set; }

	/// <summary>
	/// Declared as object, so System.Text.Json writes whatever runtime type is assigned, with all
	/// of that type's public properties.
	/// </summary>
	[JsonPropertyName("settings")]
	public object Settings { get; set; }

	[JsonPropertyName("traceparent")]
	public string Traceparent { get; set; }
}

public class UpdateWorkspacePayload
{
	[JsonPropertyName("workspace")]
	public UpdateWorkspace Workspace { get; set; }
}

public class Workspace
{
	[JsonPropertyName("id")]
	public string Id { get; set; }

	[JsonPropertyName("name")]
	public string Name { get; set; }

	[JsonPropertyName("settings")]
	public JsonElement? Settings { get; set; }

	/// <summary>
	/// Reads the JSON key "app_states" into a dictionary of App, keyed by the object's property
	/// names.
	/// </summary>
	[JsonPropertyName("app_states")]
	public Dictionary<string, App> Apps { get; set; }

	[JsonPropertyName("windows")]
	public JsonElement? Windows { get; set; }

	/// <summary>
	/// Never returns null: a wrong shape or a parse error is logged and yields an empty list, so
	/// callers cannot tell a failure from having no workspaces.
	/// </summary>
	public static List<Workspace> GetWorkspaces(JsonElement data)
	{
		try
		{
			if (data.ValueKind == JsonValueKind.Object && data.TryGetProperty("workspaces", out JsonElement workspaces))
			{
				// For example {"workspaces":[{"id":"a"}]} gives one Workspace with Id "a", while
				// {"workspaces":{}} logs the kind Object and falls through to the empty list.
				if (workspaces.ValueKind == JsonValueKind.Array)
				{
					var options = new JsonSerializerOptions
					{
						PropertyNameCaseInsensitive = true // This will allow for more flexible matching
					};
					// GetRawText turns the element back into text so the typed Deserialize can run
					// on it; an app id that is not a GUID throws here and is caught below.
					return JsonSerializer.Deserialize<List<Workspace>>(workspaces.GetRawText(), options);
				}
				UnityEngine.Debug.Log($"Unexpected workspaces element kind: {workspaces.ValueKind}");
			}
			else
			{
				UnityEngine.Debug.Log("Data does not contain a 'workspaces' property or is not an object");
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError("Error in GetWorkspaces: " + ex.Message);
		}

		return new List<Workspace>();
	}
}

public class App
{
	[JsonPropertyName("id")]
	public Guid Id { get; set; }

	[JsonPropertyName("status")]
	public string Status { get; set; }

	[JsonPropertyName("window_position")]
	public float[] WindowPosition { get; set; }

	[JsonPropertyName("settings")]
	public JsonElement? Settings { get; set; }

	[JsonPropertyName("windows")]
	public JsonElement? Windows { get; set; }
}
