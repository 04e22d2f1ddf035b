/*
 * Component for one window in the scene, holding references to its parts and the settings that are
 * saved for it. Awake links the game manager, the physics body and the canvas camera, and Start
 * finds the owning workspace from the parent. SetWindowSettings rebuilds a window's settings from
 * its current transform and header title for saving.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class WindowEntity : MonoBehaviour
{
    public WindowType windowType = WindowType.App;

    public List<WindowEntity> actionWindows = new List<WindowEntity>();

    public WindowSettings windowSettings = new WindowSettings();

    public GameManager gameManager;
    public WebviewController webviewController;
    public HeaderEntity headerEntity;
    public GameObject bodyPanel;
    public BoxCollider headerCollider;
    public GameObject[] borders;
    public Rigidbody rb;
    public BoxCollider boxCollider;
    public Vector3 targetPosition;
    public WorkspaceEntity workspaceEntity;
    public ControlWindow controlWindow;
    public Canvas canvas;
    public bool isPortfolio;
    public WindowEntity parentPortfolio;

    public int id;
    public string websocketId;

    public bool isActionWindow = false;

    private void Awake()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        rb = GetComponent<Rigidbody>();
        boxCollider = GetComponent<BoxCollider>();
        // targetPosition starts at the body's position, so code that eases toward it does not move
        // a new window.
        targetPosition = rb.position;

        // The canvas field has to be assigned before Awake, because it is used here without a
        // check.
        canvas.worldCamera = GameObject.FindWithTag("Player").GetComponent<CameraController>().mainCamera;
    }

    private void Start()
    {
        workspaceEntity = transform.parent.gameObject.GetComponent<WorkspaceEntity>();

        // Windows whose name contains Tutorial hide their borders' parent object and turn off the
        // webview one second later.
        if (name.Contains("Tutorial"))
        {
            borders[0].transform.parent.gameObject.SetActive(false);
            DisableWebview();
        }
    }
    
    /// <summary>
    /// Replaces the given windowEntity's settings, not necessarily this one's, with a new object.
    /// An empty id or url keeps the stored value. Example: a stored appId of "" with appId "a"
    /// gives "a", while a stored "b" stays "b". A null contentResolution becomes 1920 by 1080.
    /// </summary>
    public void SetWindowSettings(
    WindowEntity windowEntity,
    string workspaceId = "",
    string appId = "",
    string id = "",
    int[] contentResolution = null,
    string url = "",
    bool isLoaded = false)
    {
        windowEntity.windowSettings = new WindowSettings
        {
            workspaceId = workspaceId,

            // appId is immutable, guid falls back to existing
            appId = windowEntity.windowSettings.appId == "" ? appId : windowEntity.windowSettings.appId,
            guid = id == "" ? windowEntity.windowSettings.guid : id,

            position = new[]
            {
                windowEntity.transform.position.x,
                windowEntity.transform.position.y,
                windowEntity.transform.position.z
            },
            scale = new[]
            {
                windowEntity.transform.localScale.x,
                windowEntity.transform.localScale.y,
                windowEntity.transform.localScale.z
            },
            contentResolution = contentResolution ?? new[] { 1920, 1080 },

            // same for url
            url = url == "" ? windowEntity.windowSettings.url : url,

            title = windowEntity.headerEntity.title.text
        };
    }

    private async void DisableWebview()
    {
        await Task.Delay(1000);
        webviewController.gameObject.SetActive(false);
    }
}
