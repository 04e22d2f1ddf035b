/*
 * Reads and writes the axis-inversion and sensitivity settings of the first workspace in
 * InitHttp.workspaces. UpdateWorkspaceWindows builds a payload from those settings plus the
 * tutorial window's props and sends it as an "app_update_workspace" JSON-RPC request.
 * LoadWorkspaceSettings applies the saved values to the sensitivity controller. When no settings
 * are saved, it queues an update with defaults through QueueHttpController, which in turn calls
 * UpdateWorkspaceWindows. Both methods log their errors instead of throwing.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

public class LoadWorkspaceController : MonoBehaviour
{
    PersistencyManager persistencyManager;
    InitHttp initHttp;
    public void Start()
    {
        persistencyManager = GetComponent<PersistencyManager>();
        initHttp = FindFirstObjectByType<InitHttp>();
    }

    /// <summary>
    /// With isDefaultSettings set, the current controller values are replaced by no inversion and
    /// 50 on every axis.
    /// </summary>
    public async Task UpdateWorkspaceWindows(bool isDefaultSettings = false)
    {
        try
        {

            // An empty or null workspaces list throws here; the catch logs it and nothing is sent.
            var workspace = initHttp.workspaces[0];
            var sensitivity = persistencyManager.gameManager.homebarController.sensitivityController.sensitivity;
            var invertXYZ = persistencyManager.gameManager.homebarController.sensitivityController.invertXYZ;
            // A one-element array whose field names, invert_xyz and sensitivity, match what
            // LoadWorkspaceSettings reads back.
            var settings = new[]
            {
                new
                {
                    invert_xyz = new[] {invertXYZ.Item1, invertXYZ.Item2, invertXYZ.Item3},
                    sensitivity = new[] {sensitivity.Item1, sensitivity.Item2, sensitivity.Item3},
                }
            };

            if (isDefaultSettings)
            {
                // The reassignment compiles because both anonymous objects have the same property
                // names and types in the same order.
                settings = new[]
                {
                   new
                   {
                       invert_xyz = new[] { false, false, false },
                       sensitivity = new[] { 50f, 50f, 50f },
                   }
               };
            }

            WindowEntity tutorialWindow;

            // The loaded tutorial window is used when present; otherwise the controller's
            // tutorialWindow is used.
            if (persistencyManager.gameManager.instantiateWindowController.loadedTutorialWindow != null)
            {
                tutorialWindow = persistencyManager.gameManager.instantiateWindowController.loadedTutorialWindow;

            }
            else
            {
                tutorialWindow = persistencyManager.gameManager.instantiateWindowController.tutorialWindow;
            }

            var props = persistencyManager.saveWindowController.UpdateProps(tutorialWindow, workspace, initHttp.workspaces[0].Id);

            UpdateWorkspacePayload updateWorkspacePayload = new UpdateWorkspacePayload()
            {
                Workspace = new UpdateWorkspace()
                {
                    Id = workspace.Id,
                    Name = workspace.Name,
                    Settings = settings,
                    Windows = props
                }
            };

            await initHttp.httpRequestNode.SendJsonRpcRequestAsync("app_update_workspace", updateWorkspacePayload);

            // The payload is logged only after the request completes without throwing.
            Debug.Log("app_update_workspace: " + JsonSerializer.Serialize(updateWorkspacePayload));


        }
        catch (Exception e)
        {
            Debug.LogError("UpdateWorkspaceWindows: " + e.Message);
        }
    }

    public async Task LoadWorkspaceSettings()
    {
        try
        {

            var workspace = initHttp.workspaces[0];
            if (workspace.Settings != null)
            {

                JsonElement workspaceSettings = (JsonElement)workspace.Settings;

                if (workspaceSettings.ValueKind == JsonValueKind.Array)
                {
                    var sensitivityController = persistencyManager.gameManager.homebarController.sensitivityController;
                    // Each array element is applied in turn, so with several entries the last one
                    // wins. Each element needs invert_xyz and sensitivity arrays of at least three
                    // values.
                    foreach (var setting in workspaceSettings.EnumerateArray())
                    {
                        var invertXYZ = setting.GetProperty("invert_xyz");
                        var sensitivity = setting.GetProperty("sensitivity");

                        var invertXYZValue = new Tuple<bool, bool, bool>(invertXYZ[0].GetBoolean(), invertXYZ[1].GetBoolean(), invertXYZ[2].GetBoolean());
                        var sensitivityValue = new Tuple<float, float, float>(sensitivity[0].GetSingle(), sensitivity[1].GetSingle(), sensitivity[2].GetSingle());


                        sensitivityController.sensitivity = sensitivityValue;
                        sensitivityController.invertXYZ = invertXYZValue;
                        sensitivityController.SetUiLoadedValues();
                    }
                }
            }
            else
            {
                // With no saved settings, defaults are written to the server, but the sensitivity
                // controller is not updated in this branch.
                await persistencyManager.queueHttpController.QueueUpdateWorkspace(true);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("LoadWorkspaceSettings: " + e.Message);
        }
    }


}
