/*
 * Keeps one WebSocket connection to a server and turns its JSON-RPC text messages into
 * splash-screen progress updates and window actions in the Unity scene. ConnectAsync opens the
 * socket, retrying until it succeeds, then starts ReceiveMessagesAsync on a pool thread. That loop
 * reassembles each message and passes download progress straight to HandleDownloadProgress. Every
 * other message goes through EnqueueAsync and a trace to HandleHttpResponse on the main thread,
 * which queues INIT, CLOSE, SEARCH or other work against the active window read when the message
 * is handled. _client, _cts and _serverUri are shared by connect, send, receive and Disconnect,
 * and a send or a receive error can trigger a reconnect while auto-reconnect is on and Disconnect
 * has not cancelled the token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Telemetry;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class WebSocketClient : MonoBehaviour
{
    /// <summary>
    /// Supplies the splash screen controller, the active window, window instantiation, saving and
    /// trackpad utilities; it must be assigned before any message arrives, since the handlers
    /// dereference it without a null check.
    /// </summary>
    public GameManager gameManager;

    /// <summary>
    /// Recreated by ConnectAsync whenever it is null, Closed or Aborted, and set to null by
    /// Disconnect.
    /// </summary>
    private ClientWebSocket _client;
    private Uri _serverUri;
    /// <summary>
    /// One token shared by connect, send and receive calls; Disconnect cancels it, and the next
    /// ConnectAsync replaces a cancelled source with a fresh one.
    /// </summary>
    private CancellationTokenSource _cts;
    private InitHttp initHttp;

    /// <summary>
    /// Keeps a send, a receive error and an outside caller from running ConnectAsync at the same
    /// time; it stays true for the whole retry loop.
    /// </summary>
    private bool _isConnecting = false;
    /// <summary>
    /// Checked before the reconnects in SendMessageAsync and ReceiveMessagesAsync; SetAutoReconnect
    /// changes it.
    /// </summary>
    private bool _autoReconnect = true;
    /// <summary>
    /// Milliseconds; together with _maxDelay these set the wait between connect attempts in
    /// ConnectAsync.
    /// </summary>
    private int _baseDelay = 1000;
    private int _maxDelay = 30000;

    // Store the last reported percentage
    private int lastProgressPercentage = 0;
   

    /// <summary>
    /// Trace tags passed to the INIT and SEARCH operations queued by HandleHttpResponse; this one
    /// dictionary instance is reused for every message.
    /// </summary>
    Dictionary<string, object> websocketDict = new Dictionary<string, object> {
        { "component", "WebSocketClient" },
        { "operation.type", "handle_http_response" },
        { "service.name", "oa-app" }
    };


    /// <summary>
    /// Awake runs on Unity's main thread, before the receive task that ConnectAsync later starts on
    /// a pool thread calls Instance() through EnqueueAsync.
    /// </summary>
    private void Awake()
    {
        // Ensure the UnityMainThreadDispatcher is initialized
        UnityMainThreadDispatcher.Instance();
    }
    /// <summary>
    /// Stores the target address, reuses an open socket or makes a fresh one, then retries the
    /// handshake until it succeeds, so the returned task does not complete while the server stays
    /// unreachable. A second call made while one is running returns at once without waiting for the
    /// first.
    /// </summary>
    public async Task ConnectAsync(string serverAddress)
    {
        if (_isConnecting)
        {
            Debug.Log("Connection attempt already in progress. Skipping.");
            return;
        }
        _isConnecting = true;

        // Stored before the open-socket check, so a call made while connected changes the address
        // used by later reconnects without reconnecting now.
        _serverUri = new Uri(serverAddress);

        // An Aborted or Closed ClientWebSocket cannot connect again, so a new instance replaces
        // it.
        if (_client == null || _client.State == WebSocketState.Closed || _client.State == WebSocketState.Aborted)
        {
            _client = new ClientWebSocket();
            Debug.Log("Created new WebSocket client instance.");
        }
        else if (_client.State == WebSocketState.Open)
        {
            Debug.Log("WebSocket is already connected.");
            _isConnecting = false;
            return;
        }

        // Create a new cancellation token source if the existing one is disposed or null
        if (_cts == null || _cts.IsCancellationRequested)
        {
            _cts = new CancellationTokenSource();
        }

        int delay = _baseDelay;
        bool connected = false;
        // No attempt limit: each failure is logged, followed by a wait, and the handshake is tried
        // again.
        while (!connected)
        {
            try
            {
                // Attempt to connect to the WebSocket server
                await _client.ConnectAsync(_serverUri, _cts.Token);
                // Once the handshake completes, the flag ends the loop and the receive loop is
                // started on a pool thread with its task discarded, so this method does not wait
                // for any message.
                Debug.Log("WebSocket connected successfully.");

                connected = true; // Stop retrying once connected

                // Start listening for messages asynchronously (non-blocking)
                _ = Task.Run(async () => await ReceiveMessagesAsync());
            }
            catch (Exception ex)
            {
                // With the defaults this is min(30000, 1000 * 2) = 2000 ms; delay is not fed back
                // into the formula, so every retry waits the same 2000 ms.
                delay = Math.Min(_maxDelay, _baseDelay * 2); // Retry delay with cap
                Debug.Log($"WebSocket connection failed: {ex.Message}");
                Debug.Log($"Retrying in {delay / 1000} seconds...");
                // Recreate the client if it's in an invalid state
                if (_client.State == WebSocketState.Aborted || _client.State == WebSocketState.Closed)
                {
                    // If the failure left the socket Aborted or Closed, it cannot be reused, so it
                    // is disposed and replaced before the next attempt.
                    _client.Dispose();
                    _client = new ClientWebSocket();
                    Debug.Log("Recreated WebSocket client after failure.");
                }
                await Task.Delay(delay);
            }
        }

        // Reached only after a successful connect; clearing the flag lets later sends or receive
        // errors reconnect.
        _isConnecting = false;
    }

    // Send messages while keeping the connection open
    public async Task SendMessageAsync(string message)
    {
        // Sends the whole string as one UTF-8 text frame with EndOfMessage set. Any exception,
        // from the send or from the reconnect, is logged and rethrown to the caller.
        try
        {
            if (_client != null && _client.State == WebSocketState.Open)
            {
                ArraySegment<byte> byteToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                await _client.SendAsync(byteToSend, WebSocketMessageType.Text, true, _cts.Token);
            }
            else
            {
                // A message sent while the socket is not open is not queued; it goes out only if
                // the reconnect below ends with an open socket.
                Debug.LogError("WebSocket is not connected.");
                try
                {
                    Debug.LogWarning("WebSocketNotConnected: Attempted to send message when WebSocket is not connected");
                }
                catch (Exception telemetryEx)
                {
                    Debug.LogError($"Failed to track WebSocket not connected error: {telemetryEx.Message}");
                }
                
                // Try to reconnect before sending
                if (_autoReconnect && _serverUri != null)
                {
                    Debug.Log("Attempting to reconnect before sending message...");
                    // ConnectAsync keeps retrying until it connects, so this await can last as
                    // long as the server is down; if another connect is already running it returns
                    // at once, the state check below fails and the message is not sent.
                    await ConnectAsync(_serverUri.ToString());
                    
                    // If connection successful, send message
                    if (_client != null && _client.State == WebSocketState.Open)
                    {
                        ArraySegment<byte> byteToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
                        await _client.SendAsync(byteToSend, WebSocketMessageType.Text, true, _cts.Token);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            try
            {
                Debug.LogWarning($"{ex}: Error sending WebSocket message");
            }
            catch (Exception telemetryEx)
            {
                Debug.LogError($"Failed to track WebSocket send error: {telemetryEx.Message}");
            }
            throw;
        }
    }

    // Continuously listen for messages while keeping the connection open
    private async Task ReceiveMessagesAsync()
    {
        // 1024 bytes per read; a 2500-byte message arrives as reads of 1024, 1024 and 452 bytes,
        // which are joined in received before decoding.
        ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[1024]);

        // Ends when the socket leaves Open, for example after a close frame or after Disconnect
        // sets _client to null; the next successful ConnectAsync starts a new loop.
        while (_client != null && _client.State == WebSocketState.Open)
        {
            try
            {
                WebSocketReceiveResult result = await _client.ReceiveAsync(buffer, _cts.Token);
                // Only the first result.Count bytes of the shared buffer belong to this read; the
                // rest may still hold bytes from an earlier frame.
                List<byte> received = new List<byte>(buffer.Array.Take(result.Count));

                // A message longer than the buffer comes in several parts
                while (!result.EndOfMessage)
                {
                    result = await _client.ReceiveAsync(buffer, _cts.Token);
                    received.AddRange(buffer.Array.Take(result.Count));
                }

                // Binary and close frames are read and then dropped; a close frame changes the
                // socket state, so the while condition then stops the loop.
                if (result.MessageType == WebSocketMessageType.Text)
                {
                    string message = Encoding.UTF8.GetString(received.ToArray());
                    try
                    {
                        Debug.Log($"Received message: {message}");
                        // Deserialized here so the method name can be checked; a JsonException is
                        // only logged, and the loop goes on to the next message.
                        JsonRpcWebsocketResponse response = JsonSerializer.Deserialize<JsonRpcWebsocketResponse>(message);
                        // Progress updates are handled directly on the receive thread. Every other
                        // message is awaited through EnqueueAsync, so the loop reads nothing more
                        // until that message's traced handling has finished on the main thread.
                        if (response.Method == "download_progress") {
                            HandleDownloadProgress(response);
                        } else {
                            // Queue execution on Main Thread for Unity operations
                            await EnqueueAsync(async () =>
                            {
                                // Use our new tracing utility for HTTP request handling
                                await TracingUtility.TraceOperationAsync(
                                    "portfolio.request.initialization",
                                    async (activity) => await HandleHttpResponse(response, activity),
                                    new Dictionary<string, object>
                                    {
                                        { "component", "WebSocketClient" },
                                        { "operation.type", "handle_portfolio_response" },
                                        { "service.name", "oa-app" }
                                    }
                                );
                            });
                        }
                    }
                    catch (JsonException e)
                    {
                        Debug.LogError("Deserialization error: " + e.Message);
                    }
                }
            }
            catch (WebSocketException wsEx)
            {
                // The loop ends after this branch either way; when a reconnect happens, reading
                // continues in the new loop that ConnectAsync starts, not in this one.
                Debug.LogError($"WebSocket error: {wsEx.Message}");
                // Attempt to reconnect if auto-reconnect is enabled and the connection wasn't closed by Disconnect
                if (_autoReconnect && _serverUri != null && !_cts.IsCancellationRequested)
                {
                    await ConnectAsync(_serverUri.ToString());
                }
                break;
            }
            catch (Exception ex)
            {
                // A cancelled token fails the pending read, and the IsCancellationRequested check
                // below keeps that case, as after Disconnect, from reconnecting.
                Debug.LogError($"Unexpected error in WebSocket receive loop: {ex.Message}");
                // Attempt to reconnect if auto-reconnect is enabled and the connection wasn't closed by Disconnect
                if (_autoReconnect && _serverUri != null && !_cts.IsCancellationRequested)
                {
                    await ConnectAsync(_serverUri.ToString());
                }
                break;
            }
        }
    }

    /// <summary>
    /// Lets a pool thread run async work on Unity's main thread and await it: the returned task
    /// completes only after the queued delegate's own task finishes, and faults with that
    /// delegate's exception.
    /// </summary>
    public Task EnqueueAsync(Func<Task> task)
    {
        var tcs = new TaskCompletionSource<object>();
        UnityMainThreadDispatcher.Instance().Enqueue(async () =>
        {
            try
            {
                await task();
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        return tcs.Task;
    }

    /// <summary>
    /// Copies one progress message onto the splash screen: the loading text from the current
    /// installation state plus the app name, the version text and the percentage.
    /// </summary>
    public void HandleDownloadProgress(JsonRpcWebsocketResponse response)
    {
        try
        {
            
            AppInstallationStates appInstallationStates = gameManager.splashScreenController.appInstallationStates;
            gameManager.splashScreenController.UpdateLoadingText(string.Format("{0} {1}", appInstallationStates, response.Params.Result.AppName.UppercaseFirst()));
            // A null ContainerVersion shows an empty version text; for "v.1.2" the text becomes
            // "Version 1.2".
            gameManager.splashScreenController.UpdateVersionText(response.Params.Result.ContainerVersion?.Replace("v.", "Version ") ?? "");
            gameManager.splashScreenController.UpdateProgress(response.Params.Result.Percentage);

            //New installation
            if (response.Params.Result.Status == "InProgress")
            {
                // Records that an InProgress update arrived; the cast drops the fractional part,
                // so a percentage of 0.4 is stored as 0.
                lastProgressPercentage = (int) response.Params.Result.Percentage;
              
            }
            else if (response.Params.Result.Status == "Completed")
            {

                

                //7zip completion
                if (lastProgressPercentage == 0)
                {
                    // A Completed status with no nonzero InProgress value since the last reset
                    // resets the splash screen: InProgress 45 then Completed leaves the screen as
                    // is, while Completed on its own resets it.
                    gameManager.splashScreenController.ResetSplashScreen();
                }

               // Cleared after each completion so the next download starts again under the rule
               // above.
               lastProgressPercentage = 0;
            }

        }
        catch (Exception ex)
        {
            // Any failure, such as a missing Params or Result, is logged and not rethrown, so the
            // receive loop carries on.
            Debug.LogError($"Error handling download progress: {ex.Message}");
        }
    }

    // Handle received JSON-RPC messages
    public async Task HandleHttpResponse(JsonRpcWebsocketResponse response, Activity activity)
    {
        try
        {
            // A message without Params or Result marks the trace as failed and stops before any
            // window work is queued.
            if (response == null || response.Params == null || response.Params.Result == null)
            {
                activity?.SetTag("response.valid", false);
                TracingUtility.AddEvent("portfolio.response.invalid");
                Debug.LogError("Invalid response payload");
                activity?.SetStatus(ActivityStatusCode.Error, "Invalid response payload");
                return;
            }

            activity?.SetTag("handler.name", "portfolio.http_response");

            // Get params
            string title = response.Params.Result.Title;
            string action = response.Params.Result.Action;
            string id = response.Params.Result.Id;
            bool active = response.Params.Result.Active;
            string position = response.Params.Result.Position;
            float[] coordinates = response.Params.Result.Coordinates;
            float[] size = response.Params.Result.Size;
            int[] contentResolution = response.Params.Result.ContentResolution;
            string type = response.Params.Result.Type;
            string url = response.Params.Result.Url;

            // Only the arrays fall back to empty for logging; a null action throws here and ends
            // in the outer catch.
            Debug.Log($"Action: {action.ToUpper()}, ID: {id}, Active: {active}, Position: {position}, Coordinates: {string.Join(",", coordinates ?? new float[] { })}, Size: {string.Join(",", size ?? new float[] { })}, Content Resolution: {string.Join(",", contentResolution ?? new int[] { })}, Type: {type}, URL: {url}");

            activity?.SetTag("portfolio.window.id", id);
            activity?.SetTag("portfolio.window.title", title);
            activity?.SetTag("portfolio.window.action", action);
            activity?.SetTag("portfolio.window.active", active);
            activity?.SetTag("portfolio.window.type", type);
            activity?.SetTag("portfolio.window.url", url);

            TracingUtility.AddEvent("portfolio.response.received", new Dictionary<string, object>
            {
                { "action", action },
                { "window.id", id },
                { "active", active }
            });

            // Read once and captured by every queued lambda below, so the queued work acts on this
            // window even if activeWindow changes before it runs.
            WindowEntity windowEntity = gameManager.activeWindow;

            // Execute action on the CORRECT WindowEntity (captured before closing)
            switch (action.ToUpper())
            {
                // Each case only queues work on the dispatcher and returns, so the "dispatched"
                // events mark queuing, not completion, and the outer trace ends before the queued
                // work runs.
                case "INIT":

                    TracingUtility.AddEvent("portfolio.window.init.start");

                    
                    UnityMainThreadDispatcher.Instance().Enqueue(() => {
                        TracingUtility.TraceOperationAsync(
                                "http.request.initialization",
                                async (initActivity) =>
                                {
                                    if (windowEntity?.controlWindow != null)
                                    {
                                        // The socket id is stored only when the window has a
                                        // control window; otherwise the init only marks its trace
                                        // Ok.
                                        windowEntity.websocketId = id;
                                    }
                                    initActivity.SetStatus(ActivityStatusCode.Ok);
                                },
                                websocketDict
                            );
                         }
                    );

                  

                    TracingUtility.AddEvent("portfolio.window.init.dispatched");
                    break;
                case "CLOSE":
                    TracingUtility.AddEvent("portfolio.window.close.start");
                    UnityMainThreadDispatcher.Instance().Enqueue(async () =>
                    {
                        try
                        {
                            // Stray action windows are cleaned up and the captured window's action
                            // windows closed first; then the window is saved with both flags set
                            // before its control window closes.
                            gameManager.instantiateWindowController.CleanUpActionWindows();
                            IEnumerable<WindowEntity> actionWindows = windowEntity?.actionWindows ?? Enumerable.Empty<WindowEntity>();
                            foreach (var actionWindow in actionWindows)
                            {
                                actionWindow?.controlWindow?.CloseWindow();
                            }
                            if (windowEntity?.controlWindow != null)
                            {
                                // The save is awaited before CloseWindow, so it is taken while the
                                // window is still open.
                                await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true, true);
                                windowEntity.controlWindow.CloseWindow();
                            }
                            activity?.SetStatus(ActivityStatusCode.Ok);
                        }
                        catch (Exception ex)
                        {
                            TelemetryHelper.SetCatchExceptionTag(activity, ex, "portfolio.window.close", true);
                        }

                       
                        // Runs whether or not the close succeeded, passing false and 0.5 to the
                        // trackpad coroutine.
                        StartCoroutine(gameManager.trackpadUtilities.SetTrackpadPluginRunningState(false, 0.5f));

                    });
                    TracingUtility.AddEvent("portfolio.window.close.dispatched");
                    break;
                case "SEARCH":
                    TracingUtility.AddEvent("portfolio.window.search.start");
                    UnityMainThreadDispatcher.Instance().Enqueue(() =>
                    {
                        TracingUtility.TraceOperationAsync(
                            "http.request.initialization",
                            async (searchActivity) =>
                            {
                                try
                                {
                                    gameManager.instantiateWindowController.CleanUpActionWindows();
                                    IEnumerable<WindowEntity> actionWindows = windowEntity?.actionWindows ?? Enumerable.Empty<WindowEntity>();
                                    foreach (var actionWindow in actionWindows)
                                    {
                                        // This loop has no null check, unlike the CLOSE case; a
                                        // null entry throws and skips the remaining closes and the
                                        // save.
                                        actionWindow.controlWindow.CloseWindow();
                                    }
                                    // Cleanup runs again after the one-second wait, so windows
                                    // left after the closes are cleared before the captured window
                                    // is saved with the default flags.
                                    await Task.Delay(1000);
                                    gameManager.instantiateWindowController.CleanUpActionWindows();
                                    await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity);
                                    searchActivity?.SetStatus(ActivityStatusCode.Ok);
                                }
                                catch (Exception ex)
                                {
                                    TelemetryHelper.SetCatchExceptionTag(searchActivity, ex, "portfolio.window.search", true);
                                    Debug.LogError($"Error searching window: {ex.Message}");
                                }
                            },
                            websocketDict
                        );
                    });
                    TracingUtility.AddEvent("portfolio.window.search.dispatched");
                    break;
                default:
                    TracingUtility.AddEvent("portfolio.window.action.start");
                    UnityMainThreadDispatcher.Instance().Enqueue(async () =>
                    {
                        try
                        {
                            // windowEntity is used without a null check here, so a message with no
                            // active window ends in the catch below.
                            List<WindowEntity> windows = windowEntity.actionWindows;
                            gameManager.instantiateWindowController.CleanUpActionWindows();
                            if (!active)
                            {
                                TracingUtility.AddEvent("portfolio.window.action.destroy");
                                // Close all other windows with the same title
                                foreach (var window in windows)
                                {
                                    // With active false, every other live action window with a
                                    // matching title is closed; the captured window itself is
                                    // skipped.
                                    if (window != null && window.gameObject.activeInHierarchy && window != windowEntity && title == window.windowSettings.title)
                                    {
                                        window.controlWindow.CloseWindow();
                                    }
                                }
                            }
                            else
                            {
                                bool windowWithTitleExists = false;

                                // Search if window with same title exists
                                foreach (var window in windows)
                                {
                                    // This existence check counts inactive windows too, unlike the
                                    // close loop above.
                                    if (window != null && title == window.windowSettings.title)
                                    {
                                        windowWithTitleExists = true;
                                    }
                                }

                                if (!windowWithTitleExists)
                                {
                                    TracingUtility.AddEvent("portfolio.window.action.instantiate");
                                    // The new window goes at the mouse position on the plane at
                                    // the captured window's depth, offset by the first two
                                    // coordinates: a mouse at (2, 3) with coordinates [0.5, -1]
                                    // gives (2.5, 2). coordinates needs two values and size three,
                                    // or the indexing throws into the outer catch.
                                    Vector3 mouseWorldPosition = WindowHelper.GetMouseWorldOnPlane(windowEntity.transform.position.z, gameManager.cameraController.mainCamera);
                                    float instantiatePositionX = mouseWorldPosition.x + coordinates[0];
                                    float instantiatePositionY = mouseWorldPosition.y + coordinates[1];

                                    try
                                    {
                                        // Attach safe telemetry tags only
                                        activity.SetTag("window.title", title);
                                        activity.SetTag("window.id", id);
                                        activity.SetTag("window.type", type);

                                        // Execute Unity Action Safely
                                        await gameManager.instantiateWindowController.InstantiateActionWindow(title, new Vector3(instantiatePositionX, instantiatePositionY, windowEntity.transform.position.z), id, url, true, new Vector3(size[0], size[1], size[2]), contentResolution);
                                        activity.SetStatus(ActivityStatusCode.Ok);
                                    }
                                    catch (Exception innerEx)
                                    {
                                        TelemetryHelper.SetCatchExceptionTag(activity, innerEx, "portfolio.window.instantiate", true);

                                        Debug.LogError($"Error instantiating window: {innerEx.Message}");
                                        // Rethrown so the outer catch also logs it and skips the
                                        // delay, cleanup and save below.
                                        throw;
                                    }
                                }
                            }

                            // Reached on both the close and the instantiate paths, including when
                            // a window with the title already existed; a short pause comes before
                            // the cleanup and the save.
                            await Task.Delay(100);

                            // Clean up in case something went wrong
                            gameManager.instantiateWindowController.CleanUpActionWindows();

                            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity);
                        }
                        catch (Exception ex)
                        {
                            TelemetryHelper.SetCatchExceptionTag(activity, ex, "portfolio.window.default");
                            Debug.LogError($"Error initializing or close window: {ex.Message}");
                        }
                    });
                    TracingUtility.AddEvent("portfolio.window.action.dispatched");
                    break;
            }
        }
        catch (Exception ex)
        {
            // Covers only the synchronous part; failures inside queued work are handled by their
            // own catch blocks, not here.
            TelemetryHelper.SetCatchExceptionTag(activity, ex, "portfolio.http_response", true);
            Debug.LogError($"Error handling HTTP response: {activity} {ex.Message}");
        }
    }

    // Close connection only when exiting the application
    public void Disconnect()
    {
        // Cancelling first ends pending reads and makes the receive loop's reconnect check fail;
        // the next ConnectAsync then creates a new token source.
        if (_cts != null) {
            _cts.Cancel();
        }
        // Disposing and nulling the client ends the receive loop's while condition; a later
        // SendMessageAsync still reconnects while _autoReconnect is true.
        if (_client != null && _client.State != WebSocketState.Closed)
        {
            _client.Dispose();
            _client = null;
        }
    }

    /// <summary>
    /// Enable or disable auto-reconnection on connection loss.
    /// </summary>
    public void SetAutoReconnect(bool enabled)
    {
        // Turning it off stops the reconnects from SendMessageAsync and the receive loop; it does
        // not stop a ConnectAsync retry loop that is already running.
        _autoReconnect = enabled;
    }
}
