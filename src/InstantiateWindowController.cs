using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vuplex.WebView;
using System.Threading.Tasks;

public class InstantiateWindowController : MonoBehaviour
{

    #region Variables

    private WorkspaceController workspaceController => GetComponent<WorkspaceController>();
    public Camera mainCamera;
    public GameObject mainWorkspace;
    public List<GameObject> windows;
    private const int ceilingIncrement = 2000;
    [SerializeField] private float zOffeset;
    private GameManager gameManager;
    public WindowEntity tutorialWindow;
    public WindowEntity loadedTutorialWindow;

    #endregion
    #region Test
    private Vector3 lastInstantiatedPosition = new Vector3(0, 2000, 0);
    #endregion
    #region Lifecycle
    private void Awake()
    {
        gameManager = GetComponent<GameManager>();
    }

    void Update()
    {

    }

    #endregion

    #region Utility Methods
    public void HideInitialTutorialWindow()
    {
        tutorialWindow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Useful for bookmarking, etc. Everything we know will dynamically appear
    /// </summary>
    /// <param name="id"></param>
    /// <param name="title"></param>
    /// <param name="url"></param>
    /// <param name="position"></param>
    /// <param name="scale"></param>
    /// <param name="contentResolution"></param>
    /// <param name="isActionWindow"></param>
    /// <returns></returns>
    public async void InstantiateApp(string id, string appId, string title, string url, Vector3? position = null, Vector3? scale = null, int[] contentResolution = null, bool isLoaded = false, bool isActionWindow = false, bool isTutorialWindow = false)
    {

        // We adapt the index based on a parameter
        // if !isTutorialWindow, then 1. Else, use 2

        int tabletIndex = isTutorialWindow ? 2 : 1;
        Vector3 defaultPosition = mainCamera.transform.position + mainCamera.transform.forward * (zOffeset * 3);
        Vector3 instantiatedPosition = position ?? defaultPosition;

        GameObject instance = Instantiate(windows[tabletIndex], instantiatedPosition, Quaternion.identity);
        instance.transform.SetParent(mainWorkspace.transform, true);

        WindowEntity storedWindowEntity = instance.GetComponent<WindowEntity>();
        if (isTutorialWindow)
        {
            loadedTutorialWindow = storedWindowEntity;
        }

        if (title.Contains("Portfolio"))
        {
            storedWindowEntity.isPortfolio = true;
        }

        if (title.Contains("Portfolio"))
        {
            gameManager.activeWindow = storedWindowEntity;
        }

        SetWindowProperties(storedWindowEntity, title, "", isActionWindow, scale);

        if (gameManager.initHttp.workspaces != null)
        {
            storedWindowEntity.SetWindowSettings(storedWindowEntity, gameManager.initHttp.workspaces[0].Id, appId, id, null, url, false);

            // Loads the custom url or main page if it exists
            await SetWebviewProperties(storedWindowEntity, url, null, isLoaded);
        }
        Debug.Log($"Instantiated {storedWindowEntity.windowSettings.title} id: {id} appId: {appId} url: {url}");
    }

    public async Task InstantiateActionWindow(string title, Vector3 position, string websocketId, string url, bool isActionWindow = false, Vector3? scale = null, int[] contentResolution = null)
    {
        GameObject instance = Instantiate(windows[1], position, Quaternion.identity);
        instance.transform.SetParent(mainWorkspace.transform, true);

        WindowEntity storedWindowEntity = instance.GetComponent<WindowEntity>();
        SetWindowProperties(storedWindowEntity, title, websocketId, isActionWindow, scale);
        await SetWebviewProperties(storedWindowEntity, url, contentResolution);
        // We don't want a peculiar webpage to take focus and break our states
        if (!isActionWindow)
        {
            gameManager.activeWindow = storedWindowEntity;
        }
        Debug.Log($"Instantiated window at {position} with URL: {url}");
    }

    /// <summary>
    /// Activates a default template based on a predefined gameobject.
    /// </summary>
    /// <param name="windowEntity"></param>
    public void SetWindowProperties(WindowEntity windowEntity, string title, string websocketId = "", bool isActionWindow = false, Vector3? scale = null)
    {
        if (isActionWindow)
        {
            windowEntity.parentPortfolio = gameManager.activeWindow;
            windowEntity.parentPortfolio.actionWindows.Add(windowEntity);
        }

        // default value
        windowEntity.transform.localScale = scale ?? Vector3.one;

        windowEntity.name = title;
        windowEntity.websocketId = websocketId;
        windowEntity.isActionWindow = isActionWindow;
        windowEntity.headerEntity.title.text = title;
        gameManager.windowResizing.windowEntity = windowEntity;
        gameManager.windowResizing.SetHeaderChildSize(windowEntity);
        gameManager.windowResizing.SetBorderTopPosition(windowEntity);
        windowEntity.headerEntity.headerUi.DisableControlWindowEvents(windowEntity);

    }

    public async Task SetWebviewProperties(WindowEntity windowEntity, string url, int[] contentResolution = null, bool isLoaded = false)
    {
        await Task.Delay(1000);
        await windowEntity.webviewController.webViewPrefab.WaitUntilInitialized();

        await Task.Delay(1000);

        if (url != string.Empty)
        {
            windowEntity.webviewController.webViewPrefab.WebView.LoadUrl(url);
        }

        // Sometimes the site will load with a magnified resolution.
        contentResolution ??= new[] { 1920, 1080 };
        windowEntity.webviewController.contentResolution = contentResolution;

        Vector2Int resolution = new(Mathf.Clamp(contentResolution[0], 1280, 3840), Mathf.Clamp(contentResolution[1], 720, 3240));

        // Set the size of the prefab which will set the browser's resolution
        windowEntity.webviewController.webViewPrefab.WebView.Resize(resolution.x, resolution.y);

        // Only run whenever we're loading a saved window, or after we receive confirmation
        // that our window addition has been saved to the database
        // insantiatedWindow.isLoaded is for cases where we are re-instantiating an old window instead
        // of loading a new one.
        if (isLoaded)
        {
            gameManager.windowResizing.ResizeContentResolution(windowEntity);

            if (windowEntity.isActionWindow)
            {
                await windowEntity.webviewController.SetPortfolioActionWindowButton();
            }
        }

        // Only necessary if a user is creating a window
        if (!windowEntity.isActionWindow && !isLoaded)
        {
            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true, false, "", -1);
        }
    }

    public void CleanUpActionWindows()
    {
        if (gameManager.activeWindow != null && gameManager.activeWindow.isPortfolio)
        {
            gameManager.activeWindow.actionWindows = gameManager.activeWindow.actionWindows.Where(window => window != null && !window.Equals(null) && window.gameObject != null).ToList();
        }
    }
    #endregion
}
