/*
 * Saves windows to the backend. An app's window is saved as an entry of that app's state in the
 * workspace; the tutorial window, which has no app, is saved in the workspace's own windows under
 * "tutorialguid"; an action window is saved as part of its portfolio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

public class SaveWindowController : MonoBehaviour
{
    private const string TutorialGuid = "tutorialguid";

    PersistencyManager persistencyManager;
    InitHttp initHttp;

    private void Awake()
    {
        // Expects a PersistencyManager on the same GameObject; InitHttp may sit anywhere in the
        // scene.
        persistencyManager = GetComponent<PersistencyManager>();
        initHttp = FindFirstObjectByType<InitHttp>();
    }

    /// <summary>
    /// Saves one window as part of its app's state; any exception, including a failed request, is
    /// logged instead of thrown.
    /// </summary>
    public async Task UpdateApp(WindowEntity windowEntity, bool isInstantiated, string workspaceId, bool isDeleted, int forceWorkspaceId)
    {
        try
        {
            // An action window is saved through its portfolio, whose entry lists its open action
            // windows; the portfolio is always saved as not deleted.
            if (windowEntity.isActionWindow)
            {
                windowEntity = windowEntity.parentPortfolio;
                if (windowEntity == null)
                {
                    Debug.LogWarning("UpdateApp: the action window's portfolio is gone, nothing to save.");
                    return;
                }
                isDeleted = false;
            }

            // Without an app id the save goes through the queued workspace update instead.
            if (string.IsNullOrEmpty(windowEntity.windowSettings.appId))
            {
                await persistencyManager.queueHttpController.QueueUpdateWorkspace();
                return;
            }

            // A non-negative forceWorkspaceId indexes initHttp.workspaces and overrides
            // workspaceId; a negative one keeps the argument.
            if (forceWorkspaceId >= 0)
            {
                workspaceId = persistencyManager.gameManager.initHttp.workspaces[forceWorkspaceId].Id;
            }

            // The guid is written back, so later saves of this window reuse the same entry id.
            if (string.IsNullOrEmpty(windowEntity.windowSettings.guid))
            {
                windowEntity.windowSettings.guid = Guid.NewGuid().ToString();
            }

            var entry = WindowEntry(windowEntity, windowEntity.windowSettings.guid, workspaceId, isDeleted ? 1 : 0);

            UpdateAppStatePayload updateAppStatePayload = new UpdateAppStatePayload()
            {
                App = new UpdateAppState()
                {
                    Id = windowEntity.windowSettings.appId,
                    WorkspaceId = workspaceId,
                    WindowPosition = WindowPosition(windowEntity),
                    Settings = new[] { entry }
                }
            };

            // The log runs only when the request returns without throwing.
            await initHttp.httpRequestNode.SendJsonRpcRequestAsync("app_update_state", updateAppStatePayload);

            Debug.Log("app_update_state: " + JsonSerializer.Serialize(updateAppStatePayload));
        }
        catch (Exception e)
        {
            Debug.LogError("UpdateApp: " + e.Message);
        }
    }

    /// <summary>
    /// Rebuilds the workspace's windows list: each element with id "tutorialguid" is replaced in
    /// place by the new tutorial entry and the rest are cloned, so [a, tutorial, b] keeps its order
    /// and [a] becomes [a, tutorial].
    /// </summary>
    public object UpdateProps(WindowEntity windowEntity, Workspace workspace, string workspaceId)
    {
        // An inactive tutorial window is written with status 1, an active one with 0.
        bool isClosed = windowEntity == null || !windowEntity.gameObject.activeSelf;
        var tutorialEntry = WindowEntry(windowEntity, TutorialGuid, workspaceId, isClosed ? 1 : 0);

        List<object> windows = new List<object>();
        bool isTutorialListed = false;

        // A missing or non-array Windows value is treated as an empty list.
        if (workspace.Windows.HasValue && workspace.Windows.Value.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement window in workspace.Windows.Value.EnumerateArray())
            {
                if (window.ValueKind == JsonValueKind.Object && window.TryGetProperty("id", out JsonElement id) && id.ValueKind == JsonValueKind.String && id.GetString() == TutorialGuid)
                {
                    windows.Add(tutorialEntry);
                    isTutorialListed = true;
                }
                else
                {
                    // Clone lets the element outlive the JsonDocument behind workspace.Windows.
                    windows.Add(window.Clone());
                }
            }
        }

        if (!isTutorialListed)
        {
            windows.Add(tutorialEntry);
        }

        return windows;
    }

    /// <summary>
    /// Builds {id, props}; for a portfolio, props.windows holds each non-null, active action
    /// window's name, app id, position, size and url, otherwise an empty list.
    /// </summary>
    private object WindowEntry(WindowEntity windowEntity, string id, string workspaceId, int status)
    {
        WindowSettings settings = windowEntity.windowSettings;

        var actionWindows = new List<object>();
        if (windowEntity.isPortfolio)
        {
            foreach (WindowEntity actionWindow in windowEntity.actionWindows.Where(window => window != null && window.gameObject.activeSelf))
            {
                actionWindows.Add(new
                {
                    props = new
                    {
                        name = WindowName(actionWindow),
                        appid = actionWindow.windowSettings.appId ?? "",
                        position = WindowPosition(actionWindow),
                        size = WindowSize(actionWindow),
                        url = actionWindow.windowSettings.url ?? ""
                    }
                });
            }
        }

        return new
        {
            id = id,
            props = new
            {
                status = status,
                appid = settings.appId ?? "",
                position = WindowPosition(windowEntity),
                size = WindowSize(windowEntity),
                name = WindowName(windowEntity),
                url = settings.url ?? "",
                workspaceid = workspaceId ?? "",
                windows = actionWindows
            }
        };
    }

    // A destroyed window keeps its last saved placement.
    private static float[] WindowPosition(WindowEntity windowEntity)
    {
        // Unity's == treats a destroyed component as null, while its plain C# fields such as
        // windowSettings stay readable, which is what the fallback reads.
        if (windowEntity != null)
        {
            Vector3 position = windowEntity.transform.position;
            return new[] { position.x, position.y, position.z };
        }
        return windowEntity.windowSettings.position ?? new[] { 0f, 0f, 0f };
    }

    private static float[] WindowSize(WindowEntity windowEntity)
    {
        if (windowEntity != null)
        {
            // Size is the local scale, so a parented window saves its scale relative to the
            // parent; with no saved scale the fallback is 1, 1, 1.
            Vector3 scale = windowEntity.transform.localScale;
            return new[] { scale.x, scale.y, scale.z };
        }
        return windowEntity.windowSettings.scale ?? new[] { 1f, 1f, 1f };
    }

    private static string WindowName(WindowEntity windowEntity)
    {
        // A non-empty saved title wins over the GameObject name; a destroyed window without one
        // gets an empty name.
        if (!string.IsNullOrEmpty(windowEntity.windowSettings.title))
        {
            return windowEntity.windowSettings.title;
        }
        return windowEntity != null ? windowEntity.name : "";
    }
}
