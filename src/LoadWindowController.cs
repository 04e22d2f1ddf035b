/*
 * Restores the saved workspace windows at startup and drives the splash screen's progress display
 * while they load. LoadWorkspacesWithApps loads the workspace settings and runs
 * InitializePortfolio in portfolio mode until the active webview is initialized. It then walks the
 * "Main" workspace's app settings JSON, instantiating each window entry and any nested "windows"
 * entries. Each outer or nested instantiation adds 2.5 to offsetTimer, and every outer entry not
 * skipped by status adds a title to listOfWindowTitles. Those two values feed a second
 * InitializePortfolio call in window mode and the final wait before the splash is hidden. Start
 * must have run first, because it fills the references the loader uses.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using OpenTelemetry.Trace;
using UnityEngine;

public class LoadWindowController : MonoBehaviour
{
    PersistencyManager persistencyManager;
    InitHttp initHttp;
    /// <summary>
    /// Per-title time handed to TrackLoadingProgress for the single "Portfolio" entry in the first
    /// progress phase.
    /// </summary>
    private static int avgInitializationTime = 60;
    InstantiateWindowController instantiateWindowController;
    /// <summary>
    /// Names collect in instantiation order, outer windows and their nested windows alike, and
    /// drive the second progress phase. Nothing in this class clears the list, so a second load
    /// appends to the titles from the first.
    /// </summary>
    public List<string> listOfWindowTitles = new List<string>();
    WorkspaceController workspaceController;
    /// <summary>
    /// Grows by 2.5 for each outer or nested window instantiated. The final wait is offsetTimer *
    /// 1000 + 2000 ms, so three windows give 7.5 and a 9500 ms wait.
    /// </summary>
    public float offsetTimer = 0f;

    HttpRequestNode httpRequestNode;

    /// <summary>
    /// Delay between the simulated progress steps in InitializePortfolio, which gives roughly 60
    /// updates per second.
    /// </summary>
    private static int millisecondsPerFrame = 17;

    /// <summary>
    /// Percentage shared between the TrackLoadingProgress callback (portfolio mode only) and the
    /// increment loop that follows it, so the loop continues from wherever the coroutine left it;
    /// nothing resets it between calls.
    /// </summary>
    private float _progress = 0;
    /// <summary>
    /// Reads persistencyManager.gameManager, which PersistencyManager fills in its Awake. Unity
    /// runs Awake before Start, so the reference is already set here.
    /// </summary>
    public void Start()
    {
        persistencyManager = GetComponent<PersistencyManager>();
        initHttp = FindFirstObjectByType<InitHttp>();
        instantiateWindowController = persistencyManager.gameManager.instantiateWindowController;
        httpRequestNode = initHttp.httpRequestNode;
    }
    /// <summary>
    /// Because this method is async void, callers cannot await it. Every exception is caught and
    /// logged, and the finally block hides the splash and sets the state to Ready whether the load
    /// succeeded or not.
    /// </summary>
    public async void LoadWorkspacesWithApps()
    {
        try
        {
            await Task.Delay(1000);
            // Workspace settings (sensitivity and axis inversion) are applied before any window is
            // restored.
            await persistencyManager.loadWorkspaceController.LoadWorkspaceSettings();
            // In portfolio mode this returns only after the active webview has initialized and the
            // simulated progress has reached 100.
            await InitializePortfolio(true, avgInitializationTime, new List<string>() { "Portfolio" });
            await Task.Delay(1000);

            initHttp.appInstallationStates = AppInstallationStates.InitializingWindow;
            // Starts at 0, so only positive z positions of restored outer windows update it; it is
            // only logged.
            float largestZ = 0f;

            if (initHttp.workspaces != null)
            {
                foreach (var workspace in initHttp.workspaces)
                {

                    // Only a workspace named "Main" is restored, and null entries are skipped.
                    if (workspace != null && workspace.Name == "Main")
                    {
                        // The tutorial window is restored from workspace.Windows before the app
                        // windows.
                        LoadWindowsWorkspace(workspace);
                        foreach (var app in workspace.Apps)
                        {
                            // An app's Settings must be a JSON array of window entries; an app
                            // with anything else contributes no windows.
                            if (app.Value.Settings.HasValue && app.Value.Settings.Value.ValueKind == JsonValueKind.Array)
                            {
                                foreach (var windowApp in app.Value.Settings.Value.EnumerateArray())
                                {
                                    // A missing property makes GetProperty throw, and the outer
                                    // catch then abandons all remaining windows, not just this
                                    // one.
                                    var windowProps = windowApp.GetProperty("props");
                                    // Entries whose props.status is 1 are skipped entirely: no
                                    // title, no delay and no instantiation.
                                    if (windowProps.GetProperty("status").GetInt32() == 1) continue;
                                    var windowId = windowApp.GetProperty("id").GetString();
                                    var windowAppId = windowProps.GetProperty("appid").GetString();
                                    var windowPosition = windowProps.GetProperty("position");
                                    var windowSize = windowProps.GetProperty("size");
                                    var windowName = windowProps.GetProperty("name").GetString();
                                    var windowUrl = windowProps.GetProperty("url").GetString();
                                    var workspaceId = windowProps.GetProperty("workspaceid").GetString();

                                    listOfWindowTitles.Add(windowName);
                                    // position and size must each hold at least three numbers; a
                                    // shorter array throws when indexed.
                                    Vector3 position = new Vector3(windowPosition[0].GetSingle(), windowPosition[1].GetSingle(), windowPosition[2].GetSingle());
                                    Vector3 scale = new Vector3(windowSize[0].GetSingle(), windowSize[1].GetSingle(), windowSize[2].GetSingle());
                                    // An entry whose url equals the Portal button name is not
                                    // instantiated. It still adds its title, takes part in the
                                    // largestZ check and gets the one-second pause.
                                    if (windowUrl != ButtonName.Portal.ToString())
                                    {
                                        offsetTimer = offsetTimer + 2.5f;
                                        // The outer call passes the saved id and app id, while
                                        // nested windows pass empty strings and true for the ninth
                                        // argument.
                                        persistencyManager.gameManager.instantiateWindowController.InstantiateApp(windowId, windowAppId, windowName, windowUrl, position, scale, null, true, false, false);

                                        // if portal has window inside
                                        if (windowProps.TryGetProperty("windows", out var portalWindowsProps))
                                        {

                                            // EnumerateArray throws if "windows" holds anything
                                            // other than an array.
                                            foreach (var portalWindow in portalWindowsProps.EnumerateArray())
                                            {

                                                var innerWindowProps = portalWindow.GetProperty("props");

                                                var innerWindowName = innerWindowProps.GetProperty("name").GetString();
                                                var innerWindowAppId = innerWindowProps.GetProperty("appid").GetString();
                                                var innerWindowPosition = innerWindowProps.GetProperty("position");
                                                var innerWindowSize = innerWindowProps.GetProperty("size");
                                                var innerWindowUrl = innerWindowProps.GetProperty("url").GetString();
                                                var innerPosition = new Vector3(innerWindowPosition[0].GetSingle(), innerWindowPosition[1].GetSingle(), innerWindowPosition[2].GetSingle());
                                                var innerScale = new Vector3(innerWindowSize[0].GetSingle(), innerWindowSize[1].GetSingle(), innerWindowSize[2].GetSingle());
                                                listOfWindowTitles.Add(innerWindowName);
                                                offsetTimer = offsetTimer + 2.5f;

                                                // Nested windows are created with empty id and app
                                                // id strings.
                                                persistencyManager.gameManager.instantiateWindowController.InstantiateApp("", "", innerWindowName, innerWindowUrl, innerPosition, innerScale, null, true, true, false);
                                            }

                                        }
                                    }

                                    if (position.z > largestZ)
                                    {
                                        largestZ = position.z;
                                        Debug.Log($"largestZ: {largestZ}");
                                    }

                                    // A one-second pause follows every outer entry that was not
                                    // skipped, spacing out the instantiations.
                                    await Task.Delay(1000);
                                }
                            }
                        }
                    }
                }

            }

            persistencyManager.gameManager.splashScreenController.UpdateVersionText("");
            if (listOfWindowTitles.Count > 0)
            {
                // Window mode only starts the progress coroutine and returns, so that progress
                // runs during the wait that follows.
                await InitializePortfolio(false, 2.5f, listOfWindowTitles);
            }
            else
            {
                persistencyManager.gameManager.splashScreenController.UpdateLoadingText("Starting OA-App");
            }

            await Task.Delay((int)(offsetTimer * 1000) + 2000);

        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error in LoadWorkspacesWithApps: {e.Message}");
        }
        finally
        {
            // These run even after an exception, so the splash is never left on screen by a failed
            // load.
            persistencyManager.gameManager.splashScreenController.gameObject.SetActive(false);
            initHttp.appInstallationStates = AppInstallationStates.Ready;
            persistencyManager.gameManager.homebarController.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Two modes: both start TrackLoadingProgress as a coroutine. Window mode returns immediately.
    /// Portfolio mode waits for the active webview, stops the coroutine and then advances _progress
    /// in random steps until it reaches 100.
    /// </summary>
    private async Task InitializePortfolio(bool isPortfolioInitialization, float timePerWindow, List<string> windowTitles = null)
    {
        // For example, the title "Notes" in window mode produces "Initializing Notes Window".
        var category = isPortfolioInitialization ? "App" : "Window";
        // The state is set to InitializingPortfolio in both modes.
        initHttp.appInstallationStates = AppInstallationStates.InitializingPortfolio;
        persistencyManager.gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(initHttp.appInstallationStates);

        // loading text
        StartCoroutine(
            persistencyManager.gameManager.splashScreenController.TrackLoadingProgress(windowTitles, timePerWindow,
            (progress, currentTitle) =>
            {
                var statusText = $"Initializing {currentTitle} {category}";
                persistencyManager.gameManager.splashScreenController.UpdateLoadingText(statusText);
                persistencyManager.gameManager.splashScreenController.UpdateProgress(progress * 100f);
                // Only portfolio mode records progress, because only that mode continues it in the
                // loop below.
                if (isPortfolioInitialization)
                {
                    _progress = progress * 100f;
                }
            }));

        if (!isPortfolioInitialization)
        {
            return;
        }

        await persistencyManager.gameManager.activeWindow.webviewController.webViewPrefab.WaitUntilInitialized();
        // StopAllCoroutines stops every coroutine started on this component, including the
        // tracking one.
        StopAllCoroutines();
        //initialize.. wait until the window is initialized before asking server of current application status

        while (_progress < 100f)
        {
            // The integer Range excludes its maximum, so each step adds 1 or 2 plus 0.1 to 0.3.
            // Starting from 0, that takes about 44 to 91 steps of 17 ms each; if _progress is
            // already at least 100, the loop does not run.
            _progress += UnityEngine.Random.Range(1, 3) + UnityEngine.Random.Range(0.1f, 0.3f);

            persistencyManager.gameManager.splashScreenController.UpdateLoadingText("Initializing " + (windowTitles != null && windowTitles.Count > 0 ? windowTitles[0] : "") + " " + category);
            // Clamping matters because the last step can overshoot, for example from 99.5 to
            // 101.8.
            persistencyManager.gameManager.splashScreenController.UpdateProgress(Mathf.Clamp(_progress, 0, 100));

            await Task.Delay(millisecondsPerFrame);
        }

        // Ensure the progress is always set to 100% at the end
        persistencyManager.gameManager.splashScreenController.UpdateProgress(100f);


    }
    /// <summary>
    /// Only the entry with id "tutorialguid" in workspace.Windows is restored, unless its status is
    /// 1. It is instantiated and then hidden with HideInitialTutorialWindow.
    /// </summary>
    void LoadWindowsWorkspace(Workspace workspace)
    {
        if (workspace.Windows != null)
        {
            JsonElement windowsSetting = workspace.Windows.Value;

            if (windowsSetting.ValueKind == JsonValueKind.Array)
            {
                foreach (var windowApp in windowsSetting.EnumerateArray())
                {
                    var windowAppId = windowApp.GetProperty("id").GetString();
                    // Check for tutorial window
                    if (windowAppId == "tutorialguid")
                    {
                        var windowProps = windowApp.GetProperty("props");
                        var status = windowProps.GetProperty("status").GetInt32();
                        if (status == 1) continue;
                        var appId = windowProps.GetProperty("appid").GetString();
                        var windowPosition = windowProps.GetProperty("position");
                        var windowSize = windowProps.GetProperty("size");
                        var windowName = windowProps.GetProperty("name").GetString();
                        var windowUrl = windowProps.GetProperty("url").GetString();

                        Vector3 position = new Vector3(windowPosition[0].GetSingle(), windowPosition[1].GetSingle(), windowPosition[2].GetSingle());
                        Vector3 scale = new Vector3(windowSize[0].GetSingle(), windowSize[1].GetSingle(), windowSize[2].GetSingle());

                        persistencyManager.gameManager.instantiateWindowController.InstantiateApp(windowAppId, appId, windowName, windowUrl, position, scale, null, true, false, true);
                        persistencyManager.gameManager.instantiateWindowController.HideInitialTutorialWindow();
                    }
                }
            }
        }
    }
}
