/*
 * Holds the scene's parts that the other scripts reach through it. The fields are set in the
 * scene; activeWindow starts as the scene's tutorial window.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public InitHttp initHttp;
    public PersistencyManager persistencyManager;
    public HomebarController homebarController;
    public InstantiateWindowController instantiateWindowController;
    public SplashScreenController splashScreenController;
    public WindowEntity activeWindow;
    public TrackpadWindowRules trackpadWindowRules;
    public MouseWindowRules mouseWindowRules;
    public ControlHeaderState controlHeaderState;
    public WindowResizing windowResizing;
    public CursorController cursorController;
    public TrackpadUtilities trackpadUtilities;
    public CameraController cameraController;
    public WorkspaceController workspaceController;
    public ContainerAppsController containerAppsController;
}
