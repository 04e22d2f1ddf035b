using UnityEngine;
using Vuplex.WebView;
using System.Threading.Tasks;
using TMPro;

#if UNITY_EDITOR
using UnityEditor;
#endif

#region Webview Controller
public class WebviewController : MonoBehaviour
{
    public int[] contentResolution;
    public WindowEntity windowEntity;
    public WebViewPrefab webViewPrefab;
    private bool isWebviewActive = false;

    [SerializeField] private float rotationSpeed = 5f;

    public GameObject panelLoader;
    [SerializeField] private MeshRenderer webviewPrefabView;

    private void Awake()
    {
        webViewPrefab = GetComponent<WebViewPrefab>();

        // Set the window entity
        windowEntity = transform.parent.parent.GetComponent<WindowEntity>();
    }

    private async void Start()
    {
        if (windowEntity.CompareTag("Window"))
        {
            await webViewPrefab.WaitUntilInitialized();
            webViewPrefab.WebView.UrlChanged += async (sender, eventArgs) =>
            {
                Debug.Log("URL changed: " + eventArgs.Url);

                if (eventArgs.Url != windowEntity.windowSettings.url)
                {
                    // Set the window settings
                    if (windowEntity.gameManager.initHttp.workspaces != null)
                    {
                        windowEntity.SetWindowSettings(windowEntity, windowEntity.windowSettings.workspaceId, "", "", contentResolution, eventArgs.Url);

                        // Save the window data
                        await windowEntity.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity);
                    }
                }
            };

            AnimateLoader();

            await webViewPrefab.WaitUntilInitialized();
            webViewPrefab.WebView.LoadProgressChanged += (sender, eventArgs) =>
            {
                if (eventArgs.Progress == 1)
                {
                    panelLoader.SetActive(false);
                    webviewPrefabView.enabled = true;
                }
            };
        }
    }

    public void SetWebviewActive(bool isActive)
    {
        if (isWebviewActive == isActive)
        {
            return;
        }

        webViewPrefab.ClickingEnabled = isActive;
        webViewPrefab.HoveringEnabled = isActive;
        webViewPrefab.ScrollingEnabled = isActive;

        isWebviewActive = isActive;
    }

    private void AnimateLoader()
    {
        LeanTween
            .rotateAroundLocal(panelLoader.transform.GetChild(0).GetChild(0).gameObject, -Vector3.forward, 360f, rotationSpeed)
            .setRepeat(-1)
            .setFrom(0f);
    }

    public async Task SetPortfolioActionWindowButton()
    {
        await windowEntity.parentPortfolio.webviewController.webViewPrefab.WaitUntilInitialized();

        windowEntity.parentPortfolio.webviewController.webViewPrefab.WebView.ConsoleMessageLogged += (sender, args) =>
        {
            Debug.Log("Executed JavaScript: " + (args.Message?.ToString() ?? "null"));
        };

        // Wait otherwise the search page isn't loaded
        await Task.Delay(5000);

        var title = windowEntity.windowSettings.title;
        var escapedTitle = title.Replace("\\", "\\\\").Replace("'", "\\'");
        await windowEntity.parentPortfolio.webviewController.webViewPrefab.WebView.ExecuteJavaScript($@"
            (function () {{

                const el = [...document.querySelectorAll('.mapcontainer__button')]
                    .find(e => e.textContent.trim() === '{escapedTitle}');

                if (!el) {{
                    console.error('Button not found: {escapedTitle}');
                    return;
                }}

                const evt = new MouseEvent('mousedown', {{ bubbles: true }});
                el.dispatchEvent(evt);
                const evt2 = new MouseEvent('mouseup', {{ bubbles: true }});
                el.dispatchEvent(evt2);
                const evt3 = new MouseEvent('click', {{ bubbles: true }});
                el.dispatchEvent(evt3);

                console.log('Toggled button: {escapedTitle}');

            }})();
        ");
    }
}
#endregion
