/*
 * Runs workspace HTTP requests one at a time. Each Queue method enqueues a factory and, if no
 * drain is running, awaits ProcessQueue, which executes the queued requests in FIFO order. A
 * request queued during a drain is picked up by that drain, and its caller returns without waiting
 * for it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;

public class QueueHttpController : MonoBehaviour
{
    PersistencyManager persistencyManager;
    public InitHttp initHttp;
    public bool _isProcessing = false;
    /// <summary>
    /// Storing factories rather than started tasks means each request begins only when it is
    /// dequeued.
    /// </summary>
    private readonly Queue<System.Func<Task>> _requestQueue = new();


    private void Awake()
    {
        persistencyManager = GetComponent<PersistencyManager>();
        initHttp = FindFirstObjectByType<InitHttp>();
    }

    public async Task QueueSaveRequest(WindowEntity windowEntity, bool isInstantiated = true, bool isDeleted = false, string workspaceId = "", int forceWorkspaceId = -1)
    {
        // When workspaces is null nothing is queued, but the drain still runs for any pending
        // requests.
        if (persistencyManager.gameManager.initHttp.workspaces != null)
        {
            _requestQueue.Enqueue(() =>
            {
                // The fallback to the first workspace's id is evaluated when the request runs, not
                // when it is queued.
                return persistencyManager.saveWindowController.UpdateApp(windowEntity, isInstantiated, string.IsNullOrEmpty(workspaceId) ? initHttp.workspaces[0].Id : workspaceId, isDeleted, forceWorkspaceId);

            });
        }

        if (!_isProcessing)
        {
            await ProcessQueue();
        }
    }
    public async Task QueueUpdateWorkspace(bool isDefaultSettings = false)
    {
        if (persistencyManager.gameManager.initHttp.workspaces != null)
        {
            _requestQueue.Enqueue(() =>
            {
                return persistencyManager.loadWorkspaceController.UpdateWorkspaceWindows(isDefaultSettings);
            });
        }

        if (!_isProcessing)
        {
            await ProcessQueue();
        }
    }

    public async Task QueueGetWorkspaceRequest()
    {
        Debug.LogError("Queued Get Workspace Request");
        // Unlike the other Queue methods, this one enqueues without checking that workspaces
        // exists.
        _requestQueue.Enqueue(() =>
        {
            return TelemetryHelper.GetAllWorkspace(initHttp.ExecuteGetAllWorkspaceAsync, false);
        });

        if (!_isProcessing)
        {
            await ProcessQueue();
        }
    }
    /// <summary>
    /// A failing request is logged and the loop moves on to the next one.
    /// </summary>
    private async Task ProcessQueue()
    {
        _isProcessing = true;

        while (_requestQueue.Count > 0)
        {
            var task = _requestQueue.Dequeue();
            try
            {
                await task();
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Queued request failed: {ex.Message}");
            }
        }

        _isProcessing = false;
    }
}
