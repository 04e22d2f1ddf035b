/*
 * Drives application startup. After a one-second wait it connects the WebSocket client and
 * subscribes to an initialization channel. It then fetches the published app list over JSON-RPC
 * and walks that list to install, update and start the apps whose names contain "Portfolio". Each
 * stage is handed to a TelemetryHelper wrapper as a callback that receives an Activity to tag; the
 * callbacks record failures and rethrow, so a stage failure that comes back out of its wrapper
 * stops the stages after it, while failures of single apps are logged and passed over. State moves
 * between stages through fields: jsonPublishedApps from the install and update passes and a sorted
 * workspaces list, both read by the start pass, so that pass must run last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

public class InitHttp : MonoBehaviour
{
    /// <summary>
    /// Found by tag in Start; gives the later stages the splash screen, persistence and
    /// container-app controllers.
    /// </summary>
    GameManager gameManager;
    /// <summary>
    /// Public, but Start replaces it with the HttpRequestNode on the same GameObject; every
    /// JSON-RPC call in this class goes through it.
    /// </summary>
    public HttpRequestNode httpRequestNode;
    /// <summary>
    /// Not assigned in this class; InitializeApplicationAsync connects and subscribes with it, so
    /// it has to be set before Start runs.
    /// </summary>
    public WebSocketClient _webSocketClient;
    /// <summary>
    /// Last installation state pushed to the splash screen; each install and update pass overwrites
    /// it as apps progress, and Failed is set when a pass aborts.
    /// </summary>
    public AppInstallationStates appInstallationStates;
    /// <summary>
    /// Workspaces from the last app_get_workspaces call, sorted by GUID value; ExecuteStartAppAsync
    /// starts apps in the first entry.
    /// </summary>
    public List<Workspace> workspaces;
    /// <summary>
    /// App list last handed to the install or update pass, whose apps array ExecuteStartAppAsync
    /// reads. While it is still default (Undefined), TryGetProperty on it throws
    /// InvalidOperationException, so the start pass fails if neither pass has stored a response
    /// yet.
    /// </summary>
    public JsonElement jsonPublishedApps;
    /// <summary>
    /// Id of an app whose identifier is exactly "portfolio", set by the install and update passes
    /// when such an app has a container property; it keeps its old value when none appears.
    /// </summary>
    public string portfolioId;
    /// <summary>
    /// Name of the last Portfolio-named app with a container property seen by the install pass, or
    /// the last true-flagged one in the update pass.
    /// </summary>
    public string currentApp;

    /// <summary>
    /// Unity calls Start once before the first frame and does not await it, so the frame loop keeps
    /// running while the traced initialization proceeds.
    /// </summary>
    private async void Start()
    {
        // FindWithTag returns null when no object carries the tag, which makes this line throw
        // before any tracing starts.
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        httpRequestNode = GetComponent<HttpRequestNode>();

        // Start trace with tracing.
        await Telemetry.TracingUtility.TraceOperationAsync(
            "application.initialization",
            async (activity) =>
            {
                // The Activity may be null, which is why every use of it further down goes through
                // ?.; the dictionary below is attached to this trace.
                await InitializeApplicationAsync(activity);
            },
            new Dictionary<string, object>
            {
                ["component"] = "InitHttp",
                ["operation.type"] = "application_startup",
                ["service.name"] = "oa-app"
            }
        );
    }

    /// <summary>
    /// Steps run in a fixed order: wait, connect, subscribe, then the published-app stage. Any
    /// exception is tagged on the activity, logged and rethrown.
    /// </summary>
    private async Task InitializeApplicationAsync(System.Diagnostics.Activity activity)
    {
        try
        {
            // Give websocket some time to start.
            await Task.Delay(1000);

            // Send WebSocket message.
            activity?.SetTag("initialization.step", "websocket_connection");
            Telemetry.TracingUtility.AddEvent("websocket.connection.start", new Dictionary<string, object>
            {
                ["step"] = "websocket_connection"
            });

            // The address comes from the configuration singleton and is also set as a tag, so the
            // trace shows which address was tried.
            string serverAddress = Configuration.Instance.GetConfig().WebSocketServerAddress;
            activity?.SetTag("websocket.server_address", serverAddress);
            // Connecting is awaited before sending, so the subscribe message below goes out on a
            // socket whose connect call has completed.
            await _webSocketClient.ConnectAsync(serverAddress);

            // JSON-RPC 2.0 request built as an anonymous object; params needs the @ prefix because
            // it is a C# keyword. Serialization keeps the property names as written, giving the
            // keys jsonrpc, method, id and params, and the id is a fresh GUID on each run.
            var subscribeMessage = new
            {
                jsonrpc = "2.0",
                method = "subscribe",
                id = Guid.NewGuid(),
                @params = new { channel = "Initialize Subscription" },
            };
            // The same id is recorded in the event, linking the trace to the message that was
            // sent.
            Telemetry.TracingUtility.AddEvent("websocket.subscription.start", new Dictionary<string, object>
            {
                ["subscription.type"] = "Initialize Subscription",
                ["message.id"] = subscribeMessage.id.ToString()
            });

            // Sending is awaited, but no reply is read here.
            await _webSocketClient.SendMessageAsync(JsonSerializer.Serialize(subscribeMessage));

            activity?.SetTag("initialization.step", "published_apps_fetch");
            Telemetry.TracingUtility.AddEvent("published_apps_fetch.start");

            try
            {
                // The published-app stage runs inside a TelemetryHelper wrapper that is given
                // ExecuteGetHttpPublishedAppsAsync as its callback.
                await TelemetryHelper.GetHttpPublishedApps(
                    ExecuteGetHttpPublishedAppsAsync
                );
            }
            catch (Exception ex)
            {
                // The failure is tagged under this step's name and then rethrown, so the outer
                // catch tags and logs it again as an initialization failure.
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "published_apps_fetch", true);
                Debug.LogError($"UI setup failed: {ex.Message}");
                throw;
            }

            // Mark as successful
            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
            Telemetry.TracingUtility.AddEvent("application.initialization.completed");
        }
        catch (Exception ex)
        {
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "application.initialization", true);
            Debug.LogError($"Application initialization failed: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Fetches published apps from the server, handles installation, static apps setup,
    /// and portfolio updates with proper error handling and tracing
    /// </summary>
    private async Task ExecuteGetHttpPublishedAppsAsync(System.Diagnostics.Activity activity)
    {
        // Fetch, install, update and workspace reload run strictly in this order. Each step has
        // its own catch that tags the step name and rethrows, which skips the remaining steps and
        // ends in the outer catch here.
        try
        {
            // Fetch published apps from server
            Telemetry.TracingUtility.AddEvent("published_apps.fetch.start");
            JsonRpcResponse jsonRpcResponse;
            try
            {
                // No params are sent. The response's Result.Data holds the app list that the
                // install and update passes read, and through jsonPublishedApps the start pass as
                // well.
                jsonRpcResponse = await httpRequestNode.SendJsonRpcRequestAsync("appstore_get_published_apps", null);
            }
            catch (Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "published_apps.fetch", true);
                Debug.LogError($"Failed to fetch published apps: {ex.Message}");
                throw;
            }

            // Add tracing for response status
            activity?.SetTag("response.has_data", jsonRpcResponse.Result?.Data != null);

            Telemetry.TracingUtility.AddEvent("published_apps.fetch.completed", new Dictionary<string, object>
            {
                ["response.has_data"] = jsonRpcResponse.Result?.Data != null
            });

            // Install apps if response contains data
            try
            {
                // Data goes to the install wrapper, which invokes ExecuteInstallAppAsync. Failures
                // of single apps are handled inside that callback, so what reaches this catch is a
                // failure of the whole pass.
                await TelemetryHelper.InstallApp(
                    jsonRpcResponse.Result.Data,
                    ExecuteInstallAppAsync
                );
            }
            catch (Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "install_app", false);
                Debug.LogError($"Failed to install apps: {ex.Message}");
                throw;
            }

            // Update existing apps
            try
            {
                // Update runs after install over Data from the same response, so a Portfolio app
                // that was just installed is also sent an update request.
                await TelemetryHelper.UpdateApp(
                    jsonRpcResponse.Result.Data,
                    ExecuteUpdateAppAsync
                );
            }
            catch (Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "update_app", false);
                Debug.LogError($"Failed to update apps: {ex.Message}");
                throw;
            }

            // Reload workspace
            try
            {
                Telemetry.TracingUtility.AddEvent("workspace.reload.start");
                // The load window controller reloads first, then the workspace fetch runs;
                // ExecuteGetAllWorkspaceAsync starts the apps only when its isInitHttp argument is
                // true.
                gameManager.persistencyManager.loadWindowController.LoadWorkspacesWithApps();
                await TelemetryHelper.GetAllWorkspace(ExecuteGetAllWorkspaceAsync, true);
            }
            catch (Exception ex)
            {
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "workspace.reload", false);
                Debug.LogError($"Failed to reload workspace: {ex.Message}");
                throw;
            }

            // Mark as successful
            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
        }
        catch (Exception ex)
        {
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "published_apps.setup", true);
            Debug.LogError($"ExecuteGetHttpPublishedAppsAsync failed: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Parses a JSON string containing application information and initiates container app installations.
    /// </summary>
    private async Task ExecuteInstallAppAsync(JsonElement response, System.Diagnostics.Activity activity)
    {
        // Assigned before the try, so the start pass sees this response even when parsing it fails
        // below.
        jsonPublishedApps = response;

        try
        {
            Debug.Log($"app_install: getting a container app...\n");
            Telemetry.TracingUtility.AddEvent("app.installation.start");

            // A response without an apps property skips the loop and the summary but still marks
            // the activity Ok. A response that is not a JSON object makes TryGetProperty throw,
            // and the outer catch marks installation Failed.
            if (response.TryGetProperty("apps", out JsonElement apps))
            {
                // totalApps counts every array entry. containerApps and skippedApps count only
                // Portfolio apps with a container flag of true and false respectively, and
                // installedApps counts those whose reply status is installed. Example: five
                // entries, two Portfolio apps flagged true of which one installs, and one flagged
                // false give 5, 2, 1 and 1.
                int totalApps = 0;
                int containerApps = 0;
                int installedApps = 0;
                int skippedApps = 0;

                // EnumerateArray throws if apps is not an array; that happens outside the per-app
                // try and aborts the whole pass.
                foreach (JsonElement appItem in apps.EnumerateArray())
                {
                    // Per-app try: a missing id, name or identifier, or a container value that is
                    // not a boolean, is logged, and the loop moves on to the next entry instead of
                    // failing the pass.
                    try
                    {
                        // Incremented first, so the index in the error log is one-based: a failure
                        // on the first entry reports index 1.
                        totalApps++;

                        // Entries without app_config, or without a container property inside it,
                        // are counted in totalApps only.
                        if (appItem.TryGetProperty("app_config", out JsonElement appItem_config))
                        {
                            if (appItem_config.TryGetProperty("container", out JsonElement appItem_container))
                            {
                                string appId = appItem.GetProperty("id").GetString();
                                string appName = appItem.GetProperty("name").GetString();

                                // Contains is an ordinal, case-sensitive match, so only names that
                                // include "Portfolio" with this capitalization go further. Every
                                // other app is passed over without being counted as skipped.
                                if (appName.Contains("Portfolio"))
                                {
                                    currentApp = appName;

                                    // The identifier must equal "portfolio" exactly; when several
                                    // Portfolio-named apps pass the name check, portfolioId ends
                                    // up with the last one carrying this identifier.
                                    if (appItem.GetProperty("identifier").GetString() == "portfolio")
                                    {
                                        portfolioId = appId;
                                    }

                                    // Only apps flagged true are installed; a false flag counts
                                    // the app as skipped.
                                    if (appItem_container.GetBoolean())
                                    {
                                        containerApps++;

                                        InstallAppPayload installAppPayload = new()
                                        {
                                            App = new InstallApp
                                            {
                                                Id = appId
                                            }
                                        };

                                        bool isPortfolio = appItem.GetProperty("identifier").GetString() == "portfolio";

                                        TelemetryHelper.SetTracingProcess($"app.install.{appName.ToLower()}.start", appId, appName, isPortfolio);

                                        Debug.Log($"{httpRequestNode._appstoreApiUrl} {appId} {appName} installing container. \n");
                                        // The shared state is set and pushed to the splash screen
                                        // before the request, so the screen shows installing while
                                        // the call is pending.
                                        appInstallationStates = AppInstallationStates.Installing;

                                        gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);
                                        try
                                        {
                                            // Make an HTTP request to install the app.
                                            JsonRpcResponse jsonRpcResponse = await httpRequestNode.SendJsonRpcRequestAsync("app_install", installAppPayload);
                                            // The whole response is serialized into the log before
                                            // it is checked.
                                            Debug.Log($"app_install: {JsonSerializer.Serialize(jsonRpcResponse)} \n");

                                            // When the response, its result or its data is
                                            // missing, the app is neither counted as installed nor
                                            // traced as failed.
                                            if (jsonRpcResponse?.Result?.Data != null)
                                            {
                                                JsonElement resultElement = jsonRpcResponse.Result.Data;
                                                // Data without a status property throws
                                                // KeyNotFoundException, which the catch below
                                                // records for this app.
                                                string status = resultElement.GetProperty("status").GetString();

                                                // Any status other than the exact string installed
                                                // is traced as failed, and the counters and the
                                                // splash state stay as they are.
                                                if (status == "installed")
                                                {
                                                    installedApps++;
                                                    Debug.Log("App installed successfully.");
                                                    appInstallationStates = AppInstallationStates.Installed;

                                                    gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

                                                    var statusTags = new (string key, object value)[]
                                                    {
                                                        ("status", status)
                                                    };
                                                    TelemetryHelper.SetTracingProcess($"app.install.{appName.ToLower()}.success", appId, appName, isPortfolio, statusTags);
                                                }
                                                else
                                                {
                                                    var statusTags = new (string key, object value)[]
                                                    {
                                                        ("status", status)
                                                    };
                                                    TelemetryHelper.SetTracingProcess($"app.install.{appName.ToLower()}.failed", appId, appName, isPortfolio, statusTags);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure for one app is recorded with its id and
                                            // name and not rethrown, so the loop continues with
                                            // the next app and the pass can still end Ok.
                                            var contextTags = new (string key, object value)[]
                                            {
                                                ("app.id", appId),
                                                ("app.name", appName)
                                            };
                                            TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.install.individual", false, contextTags);
                                            Debug.LogError($"Failed to install app {appName} ({appId}): {ex.Message}");
                                        }
                                    }
                                    else
                                    {
                                        skippedApps++;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var contextTags = new (string key, object value)[]
                        {
                            ("app.index", totalApps)
                        };
                        TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.processing", false, contextTags);
                        Debug.LogError($"Failed to process app at index {totalApps}: {ex.Message}");
                    }
                }

                // Log installation summary
                Debug.Log("Total apps: " + totalApps);
                // The summary is emitted only when an apps array was found; the update pass calls
                // the same helper with the label updated.
                TelemetryHelper.SetAppsStatusSummary(activity, "installed", totalApps, containerApps, installedApps, skippedApps);
            }

            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
            Telemetry.TracingUtility.AddEvent("application.install_apps.completed");
        }
        catch (Exception ex)
        {
            // Reached only by failures outside the per-app handling, such as a response that is
            // not an object or apps that is not an array. The splash screen is switched to Failed
            // before the exception is rethrown to the wrapper.
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.installation", true);

            appInstallationStates = AppInstallationStates.Failed;
            gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

            Debug.LogError($"Error app_install: Maximum retries reached and unable to connect to the server. Click Restart to try again. \n " + ex.Message + " \n");

            throw;
        }
    }

    /// <summary>
    /// Parses a JSON string containing application information and initiates container app updates.
    /// </summary>
    private async Task ExecuteUpdateAppAsync(JsonElement response, System.Diagnostics.Activity activity)
    {
        // Works like the install pass, with different selection rules: portfolioId is taken before
        // the name check, and a request goes out only when the container flag is true and the name
        // contains "Portfolio".
        try
        {
            // Overwrites the value stored by the install pass; both passes are handed Data from
            // the same response, so the start pass reads that list.
            jsonPublishedApps = response;

            Debug.Log($"app_update: getting a container app...\n");
            Telemetry.TracingUtility.AddEvent("app.update.start");

            JsonElement apps;

            if (response.TryGetProperty("apps", out apps))
            {
                // Unlike the install pass, skippedApps here counts every app with a container
                // property that is not both flagged true and Portfolio-named. Example: one true
                // Portfolio app that updates, one true non-Portfolio app and one false Portfolio
                // app give containerApps 1, updatedApps 1 and skippedApps 2.
                int totalApps = 0;
                int containerApps = 0;
                int updatedApps = 0;
                int skippedApps = 0;

                foreach (JsonElement appItem in apps.EnumerateArray())
                {
                    try
                    {
                        totalApps++;

                        if (appItem.TryGetProperty("app_config", out JsonElement appItem_config))
                        {
                            if (appItem_config.TryGetProperty("container", out JsonElement appItem_container))
                            {
                                string appId = appItem.GetProperty("id").GetString();
                                string appName = appItem.GetProperty("name").GetString();

                                // Checked for every app with a container property, before the name
                                // filter, so an app with the portfolio identifier but without
                                // "Portfolio" in its name still sets portfolioId.
                                if (appItem.GetProperty("identifier").GetString() == "portfolio")
                                {
                                    portfolioId = appId;
                                }

                                // GetBoolean is evaluated first, so a container value that is not
                                // a boolean throws even for non-Portfolio apps and lands in the
                                // per-app catch.
                                if (appItem_container.GetBoolean() && appName.Contains("Portfolio"))
                                {
                                    containerApps++;
                                    currentApp = appName;

                                    UpdateAppPayload updateAppPayload = new()
                                    {
                                        App = new UpdateApp
                                        {
                                            Id = appId,
                                        }
                                    };

                                    bool isPortfolio = appItem.GetProperty("identifier").GetString() == "portfolio";

                                    TelemetryHelper.SetTracingProcess($"app.update.{appName.ToLower()}.start", appId, appName, isPortfolio);
                                    Debug.Log($"{appId} {appName} updating container. \n");
                                    appInstallationStates = AppInstallationStates.Updating;

                                    gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

                                    try
                                    {
                                        // Initiates an asynchronous HTTP request to update the app. 
                                        JsonRpcResponse jsonRpcResponse = await httpRequestNode.SendJsonRpcRequestAsync("app_update", updateAppPayload);
                                        // A null response or result throws NullReferenceException
                                        // here, and the update catch below records it for this
                                        // app.
                                        JsonElement resultElement = jsonRpcResponse.Result.Data;
                                        string status = resultElement.GetProperty("status").GetString();

                                        // Only the exact status updated counts; any other status
                                        // is traced as failed with the status value attached.
                                        if (status == "updated")
                                        {
                                            updatedApps++;
                                            Debug.Log("App updated successfully.");
                                            appInstallationStates = AppInstallationStates.Updated;

                                            gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

                                            var statusTags = new (string key, object value)[]
                                            {
                                                ("status", status)
                                            };
                                            TelemetryHelper.SetTracingProcess($"app.update.{appName.ToLower()}.success", appId, appName, isPortfolio, statusTags);
                                        }
                                        else
                                        {
                                            var statusTags = new (string key, object value)[]
                                            {
                                                ("status", status)
                                            };
                                            TelemetryHelper.SetTracingProcess($"app.update.{appName.ToLower()}.failed", appId, appName, isPortfolio, statusTags);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        var contextTags = new (string key, object value)[]
                                        {
                                            ("app.id", appId),
                                            ("app.name", appName)
                                        };
                                        TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.update.individual", false, contextTags);
                                        Debug.LogError($"Failed to update app {appName} ({appId}): {ex.Message}");
                                    }
                                }
                                else
                                {
                                    skippedApps++;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This tag is named total_apps but carries the same one-based position as
                        // the log message.
                        var contextTags = new (string key, object value)[]
                        {
                            ("total_apps", totalApps)
                        };
                        TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.processing", false, contextTags);
                        Debug.LogError($"Failed to process app at index {totalApps}: {ex.Message}");
                    }
                }

                // The summary, the Ok status and the completion event all sit inside the apps
                // check, so a response without apps leaves the status unset here, unlike the
                // install pass.
                TelemetryHelper.SetAppsStatusSummary(activity, "updated", totalApps, containerApps, updatedApps, skippedApps);
                activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
                Telemetry.TracingUtility.AddEvent("application.update_apps.completed");
            }
        }
        catch (Exception ex)
        {
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.update", true);

            appInstallationStates = AppInstallationStates.Failed;

            gameManager.splashScreenController.HandleOnAppInstallationStatesChanged(appInstallationStates);

            // Logged as a warning rather than an error, though the exception is still rethrown.
            Debug.LogWarning($"Error app_update: Maximum retries reached and unable to connect to the server. Click Restart to try again. \n " + ex.Message + " \n");

            throw;
        }
    }

    /// <summary>
    /// asynchronously sends a JSON-RPC request to retrieve all workspace data 
    /// and initiates the starting of all application instances once the data has been successfully fetched.
    /// </summary>
    public async Task ExecuteGetAllWorkspaceAsync(bool isInitHttp, System.Diagnostics.Activity activity)
    {
        // Fetches the workspaces and stores them sorted in the workspaces field. Only when
        // isInitHttp is true does it go on to the start pass; otherwise it just refreshes the
        // field.
        try
        {
            Telemetry.TracingUtility.AddEvent("workspace.fetch.start", new Dictionary<string, object>
            {
                ["init_http"] = isInitHttp
            });

            // Make an HTTP request to get all workspace.
            GetWorkspacePayload getWorkspacePayload = new()
            {
                Workspace = new GetWorkspace()
            };

            JsonRpcResponse jsonRpcResponse;
            try
            {
                // The payload carries a GetWorkspace with no properties set.
                jsonRpcResponse = await httpRequestNode.SendJsonRpcRequestAsync("app_get_workspaces", getWorkspacePayload);
            }
            catch (Exception ex)
            {
                var contextTags = new (string key, object value)[]
                {
                    ("init_http", isInitHttp)
                };
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "workspace.fetch", true, contextTags);
                Debug.LogError($"Failed to fetch workspaces: {ex.Message}");
                throw;
            }

            // Add tracing for response status
            activity?.SetTag("response.has_data", jsonRpcResponse.Result?.Data != null);

            try
            {
                // Parsing and sorting share one catch, so a malformed response and a workspace id
                // that is not a GUID are both reported as a parsing failure. If sorting throws,
                // the field keeps the unsorted list assigned on this line.
                workspaces = Workspace.GetWorkspaces(jsonRpcResponse.Result.Data);
                // Guid.Parse throws FormatException for ids that are not GUIDs. The order follows
                // Guid comparison, not string order, and decides which workspace sits at index 0
                // for ExecuteStartAppAsync; the same set of ids always sorts the same way.
                workspaces = workspaces.OrderBy(w => Guid.Parse(w.Id)).ToList();
            }
            catch (Exception ex)
            {
                var contextTags = new (string key, object value)[]
                {
                    ("response.has_data", jsonRpcResponse.Result?.Data != null)
                };
                TelemetryHelper.SetCatchExceptionTag(activity, ex, "workspace.parsing", true, contextTags);
                Debug.LogError($"Failed to parse workspaces: {ex.Message}");
                throw;
            }

            // An empty list gives a count of 0 and is not rejected here; the start pass then fails
            // when it reads index 0.
            activity?.SetTag("workspace.count", workspaces.Count);

            Telemetry.TracingUtility.AddEvent("workspace.parsed", new Dictionary<string, object>
            {
                ["workspace.count"] = workspaces.Count,
                ["sorted"] = true
            });

            Debug.Log($"{JsonSerializer.Serialize(jsonRpcResponse)}\n");

            if (isInitHttp)
            {
                activity?.SetTag("next_step", "start_app");

                try
                {
                    // Within ExecuteStartAppAsync, isInitialize only feeds the summary and the
                    // trace tags, not which apps are started.
                    await TelemetryHelper.StartApp(ExecuteStartAppAsync, true);
                }
                catch (Exception ex)
                {
                    TelemetryHelper.SetCatchExceptionTag(activity, ex, "start_app", true);
                    Debug.LogError($"Failed to start app: {ex.Message}");
                    throw;
                }
            }

            // Mark as successful
            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
            Telemetry.TracingUtility.AddEvent("workspace.get_all.completed", new Dictionary<string, object>
            {
                ["workspace.count"] = workspaces.Count,
                ["started_app"] = isInitHttp
            });
        }
        catch (Exception ex)
        {
            var contextTags = new (string key, object value)[]
            {
                ("init_http", isInitHttp)
            };
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "workspace.get_all", true, contextTags);
            Debug.LogError($"ExecuteGetAllWorkspaceAsync failed: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Starts task for each app. Starting up each app server and display it in the UI.
    /// </summary>
    public async Task ExecuteStartAppAsync(bool isInitialize, System.Diagnostics.Activity activity)
    {
        // Depends on earlier stages: jsonPublishedApps from the install or update pass, and a
        // non-empty workspaces list. With an empty list the index below throws
        // ArgumentOutOfRangeException, which the outer catch records and rethrows.
        try
        {
            string workspaceId = "";

            // Determine workspace ID
            if (workspaceId == "")
            {
                // The first workspace after the GUID sort receives every app started in this pass.
                workspaceId = workspaces[0].Id;
            }

            activity?.SetTag("workspace.id", workspaceId);

            Telemetry.TracingUtility.AddEvent("app.start.workspace_selected", new Dictionary<string, object>
            {
                ["workspace.id"] = workspaceId
            });

            // Process apps
            if (jsonPublishedApps.TryGetProperty("apps", out JsonElement apps))
            {
                // containerApps counts apps flagged true and visibleApps those marked visible.
                // Both count every entry with a container property whose fields all parse, not
                // just the Portfolio ones.
                int totalApps = 0;
                int containerApps = 0;
                int visibleApps = 0;

                foreach (JsonElement appItem in apps.EnumerateArray())
                {
                    try
                    {
                        totalApps++;

                        if (appItem.TryGetProperty("app_config", out JsonElement appItem_config))
                        {
                            if (appItem_config.TryGetProperty("container", out JsonElement appItem_container))
                            {
                                // Extract app properties
                                string appName = appItem.GetProperty("name").GetString();
                                string appId = appItem.GetProperty("id").GetString();
                                // title, type, visible and icon are required: a missing one throws
                                // KeyNotFoundException into the per-app catch, and that app is
                                // neither counted nor started. url is optional and stays empty
                                // when absent.
                                string appTitle = appItem_config.GetProperty("title").GetString();
                                string appType = appItem_config.GetProperty("type").GetString();
                                string appUrl = "";
                                bool appContainer = appItem_container.GetBoolean();

                                if (appItem_config.TryGetProperty("url", out JsonElement appItem_url))
                                {
                                    appUrl = appItem_url.GetString();
                                }

                                bool appVisible = appItem_config.GetProperty("visible").GetBoolean();
                                string appIcon = appItem.GetProperty("icon").GetString();

                                if (appContainer)
                                {
                                    containerApps++;
                                }

                                if (appVisible)
                                {
                                    visibleApps++;
                                }

                                // Only Portfolio-named apps get a start request and a button; the
                                // others only add to the counters.
                                if (appName.Contains("Portfolio"))
                                {
                                    StartAppPayload startAppPayload = new()
                                    {
                                        App = new StartApp
                                        {
                                            Id = appId,
                                            WorkspaceId = workspaceId,
                                        }
                                    };

                                    // The start event is traced before the request. The reply is
                                    // only logged, not inspected, so any request that returns
                                    // without throwing leads to a button.
                                    TelemetryHelper.SetStartAppEvent(appId, appName, appTitle, appType, appContainer, appVisible);

                                    try
                                    {
                                        // Sends a request to start up the app. 
                                        JsonRpcResponse jsonRpcResponse = await httpRequestNode.SendJsonRpcRequestAsync("app_start", startAppPayload);

                                        // response from http request
                                        Debug.Log($"startappresp {JsonSerializer.Serialize(jsonRpcResponse)}\n");
                                    }
                                    catch (Exception ex)
                                    {
                                        var contextTags = new (string key, object value)[]
                                        {
                                            ("app.id", appId),
                                            ("app.name", appName)
                                        };
                                        TelemetryHelper.SetCatchExceptionTag(activity, ex, $"app.start.{appName.ToLower()}", false, contextTags);
                                        Debug.LogError($"Failed to start app {appName} ({appId}): {ex.Message}");
                                        // continue skips SetButtons, so an app whose start request
                                        // throws gets no button; later apps are still processed.
                                        continue;
                                    }

                                    // Sets a button for the app. 
                                    gameManager.containerAppsController.SetButtons(appId, appName, appUrl);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var contextTags = new (string key, object value)[]
                        {
                            ("app.count", totalApps)
                        };
                        TelemetryHelper.SetCatchExceptionTag(activity, ex, "app.processing", false, contextTags);
                        Debug.LogError($"Failed to process app at index {totalApps}: {ex.Message}");
                    }
                }

                // isInitialize is used only by this summary and by the completion event.
                TelemetryHelper.SetStartAppSummary(activity, totalApps, containerApps, visibleApps, isInitialize);
            }

            // Mark as successful
            activity?.SetStatus(System.Diagnostics.ActivityStatusCode.Ok);
            Telemetry.TracingUtility.AddEvent("application.start_app.completed", new Dictionary<string, object>
            {
                ["workspace.id"] = workspaceId,
                ["initialize"] = isInitialize
            });
        }
        catch (Exception ex)
        {
            var contextTags = new (string key, object value)[]
            {
                ("initialize", isInitialize)
            };
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "application.start_app", true, contextTags);
            Debug.LogError($"ExecuteStartAppAsync failed: {ex.Message}");
            throw;
        }
    }
}
