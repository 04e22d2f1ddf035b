// The start: builds the scene that the engine would load from the project's scene and prefabs.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuplex.WebView;

public static class SceneBuilder
{
    /// <summary>
    /// The player's world start. The main camera is created at the same point, so it sits at the
    /// player's origin with no local offset.
    /// </summary>
    public static readonly Vector3 PlayerStart = new Vector3(0f, 15f, 0f);

    /// <summary>
    /// Builds a fresh scene; mouse is the scene's setting for a machine with a mouse.
    /// </summary>
    public static GameManager Build(bool mouse)
    {
        // Every object that Build creates lies between this call and EndScene at the end, and the
        // trackpad plugin is reset before any of them exists.
        EngineLoop.BeginScene();
        TrackpadPlugin.Reset();

        // The player root carries the Rigidbody and box collider. CameraController goes on that
        // root and is given both the body and the child camera.
        GameObject player = Create("Player", null, PlayerStart);
        player.tag = "Player";
        Rigidbody playerBody = player.AddComponent<Rigidbody>();
        player.AddComponent<BoxCollider>();
        GameObject cameraObject = Create("Main Camera", player.transform, PlayerStart);
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        CameraController cameraController = player.AddComponent<CameraController>();
        cameraController.mainCamera = camera;
        cameraController.rb = playerBody;
        // The --mouse argument from Program arrives here. Without it the flag is false.
        cameraController.isMouseScroll = mouse;

        // The main workspace's floor lies at y 0. The portal workspace sits 2000 units away on x
        // at y 15, with its floor 20 below at y -5.
        GameObject mainWorkspace = CreateWorkspace("MainWorkspace", Vector3.zero, 0f);
        GameObject portalWorkspace = CreateWorkspace("PortalWorkspace", new Vector3(2000f, 15f, 0f), -20f);

        GameObject managerObject = Create("GameManager", null, Vector3.zero);
        managerObject.tag = "GameManager";
        // Every controller goes on this one GameManager object and is wired into its fields, so
        // other scripts can reach it through GameManager.
        GameManager gameManager = managerObject.AddComponent<GameManager>();
        gameManager.controlHeaderState = managerObject.AddComponent<ControlHeaderState>();
        gameManager.instantiateWindowController = managerObject.AddComponent<InstantiateWindowController>();
        gameManager.workspaceController = managerObject.AddComponent<WorkspaceController>();
        // The cursor is set by the resizing's Update before the window rules read it.
        gameManager.windowResizing = managerObject.AddComponent<WindowResizing>();
        gameManager.mouseWindowRules = managerObject.AddComponent<MouseWindowRules>();
        gameManager.trackpadWindowRules = managerObject.AddComponent<TrackpadWindowRules>();
        gameManager.trackpadUtilities = managerObject.AddComponent<TrackpadUtilities>();
        gameManager.cursorController = managerObject.AddComponent<CursorController>();
        gameManager.containerAppsController = managerObject.AddComponent<ContainerAppsController>();
        gameManager.persistencyManager = managerObject.AddComponent<PersistencyManager>();
        // These four have no GameManager field and are only added so they run on the same object.
        managerObject.AddComponent<QueueHttpController>();
        managerObject.AddComponent<SaveWindowController>();
        managerObject.AddComponent<LoadWindowController>();
        managerObject.AddComponent<LoadWorkspaceController>();
        gameManager.cameraController = cameraController;
        gameManager.windowResizing.mainCamera = camera;
        // The scene starts in the main workspace with an empty window list. Build itself adds no
        // window to it, not even the tutorial window.
        gameManager.workspaceController.currentWorkspace = mainWorkspace;
        gameManager.workspaceController.windows = new List<WindowEntity>();

        // The HTTP start-up gets its own InitHttp object. The WebSocketClient is handed the
        // GameManager and InitHttp is handed the client, so each side can reach the other.
        GameObject initObject = Create("InitHttp", null, Vector3.zero);
        gameManager.initHttp = initObject.AddComponent<InitHttp>();
        gameManager.initHttp.httpRequestNode = initObject.AddComponent<HttpRequestNode>();
        WebSocketClient webSocketClient = initObject.AddComponent<WebSocketClient>();
        webSocketClient.gameManager = gameManager;
        gameManager.initHttp._webSocketClient = webSocketClient;

        // Two unparented windows at the origin become prefabs to instantiate from. A third, live
        // tutorial window stands in the main workspace at (0, 15, 30), level with the player's
        // start and 30 units along z.
        GameObject appWindow = CreateWindow("AppWindow", "App", null, Vector3.zero);
        GameObject tutorialPrefab = CreateWindow("TutorialWindow", "Tutorial", null, Vector3.zero);
        EngineLoop.MakePrefab(appWindow);
        EngineLoop.MakePrefab(tutorialPrefab);
        GameObject tutorialWindow = CreateWindow("TutorialWindow", "Tutorial", mainWorkspace.transform, new Vector3(0f, 15f, 30f));
        InstantiateWindowController instantiate = gameManager.instantiateWindowController;
        instantiate.mainCamera = camera;
        instantiate.mainWorkspace = mainWorkspace;
        // Slot 0 is left null, so the app prefab is at index 1 and the tutorial prefab at index 2.
        instantiate.windows = new List<GameObject> { null, appWindow, tutorialPrefab };
        instantiate.tutorialWindow = tutorialWindow.GetComponent<WindowEntity>();
        // zOffeset is private, so it is set by reflection under its exact name.
        SetField(instantiate, "zOffeset", 10f);
        gameManager.activeWindow = instantiate.tutorialWindow;

        // The UI, portal and samples come after the managers and windows they refer to, and before
        // EndScene closes the scene.
        CreateUi(gameManager);
        CreatePortal(mainWorkspace, portalWorkspace);
        CreateSamples();

        EngineLoop.EndScene();
        return gameManager;
    }

    #region Workspaces
    private static GameObject CreateWorkspace(string name, Vector3 position, float floorHeight)
    {
        GameObject workspace = Create(name, null, position);
        workspace.tag = "Workspace";
        WorkspaceEntity entity = workspace.AddComponent<WorkspaceEntity>();
        // For the portal workspace, (2000, 15, 0) plus (0, -20, 0) puts this 1000 by 1000 slab at
        // (2000, -5, 0).
        entity.floor = Create("Floor", workspace.transform, position + new Vector3(0f, floorHeight, 0f), new Vector3(1000f, 0.1f, 1000f));
        entity.floor.tag = "Ground";
        entity.floor.AddComponent<BoxCollider>();
        entity.floor.AddComponent<MeshRenderer>().material.color = new Color(0.15f, 0.15f, 0.2f);
        return workspace;
    }

    /// <summary>
    /// A portal in the main workspace that leads to the second one, and an exit back. Each trigger's
    /// up axis faces the side that the player comes from.
    /// </summary>
    private static void CreatePortal(GameObject mainWorkspace, GameObject portalWorkspace)
    {
        // The entrance stands in the main workspace at (-25, 15, 40). The exit is the portal
        // workspace's own origin, (2000, 15, 0).
        Vector3 enterPosition = new Vector3(-25f, 15f, 40f);
        Vector3 exitPosition = portalWorkspace.transform.position;
        GameObject portal = Create("Portal", mainWorkspace.transform, enterPosition);
        PortalEntity portalEntity = portal.AddComponent<PortalEntity>();
        portalEntity.portalWorkspace = portalWorkspace;
        portalEntity.previousWorkspace = mainWorkspace;
        // The visible plane is 8 by 8, almost flat, and shares the entrance's position.
        portalEntity.portalRenderer = Create("PortalPlane", portal.transform, enterPosition, new Vector3(8f, 8f, 0.01f)).AddComponent<MeshRenderer>();

        // The entrance's receiver lies in the portal workspace at (2000, 15, 5). The exit's
        // receiver lies in the main workspace at (-25, 15, 30), 10 back along z from the entrance.
        Transform enterReceiver = Create("EnterReceiver", portalWorkspace.transform, new Vector3(portalWorkspace.transform.position.x, portalWorkspace.transform.position.y, 5f)).transform;
        Transform exitReceiver = Create("ExitReceiver", mainWorkspace.transform, enterPosition - new Vector3(0f, 0f, 10f)).transform;
        // The two triggers are tilted opposite ways about x, by -90 and 90 degrees, and each is
        // paired with the receiver in the other workspace.
        portalEntity.portalEnterCollider = CreateTrigger("PortalEnter", portal.transform, enterPosition, -90f, portalEntity, enterReceiver);
        portalEntity.portalExitCollider = CreateTrigger("PortalExit", portalWorkspace.transform, exitPosition, 90f, portalEntity, exitReceiver);

        // The portal camera sits at the exit. Its portal is the exit trigger and its otherPortal
        // the entrance trigger; portalEntity is private, so it is set by reflection.
        GameObject cameraObject = Create("PortalCamera", portalWorkspace.transform, exitPosition);
        portalEntity.portalCamera = cameraObject.AddComponent<Camera>();
        PortalCamera portalCamera = cameraObject.AddComponent<PortalCamera>();
        portalCamera.portal = portalEntity.portalExitCollider.transform;
        portalCamera.otherPortal = portalEntity.portalEnterCollider.transform;
        SetField(portalCamera, "portalEntity", portalEntity);
        portal.AddComponent<PortalTextureSetup>();
    }

    private static GameObject CreateTrigger(string name, Transform parent, Vector3 position, float facing, PortalEntity portalEntity, Transform receiver)
    {
        // Each trigger is an 8 by 6 by 8 box. On the Ignore Raycast layer it is skipped by
        // raycasts that use the default layer mask.
        GameObject trigger = Create(name, parent, position, new Vector3(8f, 6f, 8f));
        trigger.transform.rotation = Quaternion.Euler(facing, 0f, 0f);
        trigger.layer = LayerMask.NameToLayer("Ignore Raycast");
        trigger.AddComponent<BoxCollider>().isTrigger = true;
        PortalTeleporter teleporter = trigger.AddComponent<PortalTeleporter>();
        teleporter.portalEntity = portalEntity;
        teleporter.reciever = receiver;
        return trigger;
    }
    #endregion

    #region Windows
    /// <summary>
    /// A window as the prefabs lay it out: the header with its title and buttons, the header collider,
    /// the body with the web view, the borders, the control strip and the canvas. The body is 16 by 9
    /// units at scale 1; the header's buttons sit on its top edge, where the top borders follow them.
    /// </summary>
    private static GameObject CreateWindow(string name, string title, Transform parent, Vector3 position)
    {
        GameObject window = Create(name, parent, position);
        window.tag = "Window";
        WindowEntity entity = window.AddComponent<WindowEntity>();
        entity.rb = window.AddComponent<Rigidbody>();
        entity.boxCollider = window.AddComponent<BoxCollider>();
        // The root's collider covers the 16 by 9 body and is 0.2 deep.
        entity.boxCollider.size = new Vector3(16f, 9f, 0.2f);

        // The header centre is 5 above the window centre. The title sits 5 to its left, and the
        // two buttons sit at y 5.6, at 6 and 7 to the right.
        GameObject header = Create("Header", window.transform, position + new Vector3(0f, 5f, 0f));
        entity.headerEntity = header.AddComponent<HeaderEntity>();
        entity.headerEntity.headerUi = header.AddComponent<HeaderUi>();
        entity.headerEntity.headerUi.headerRenderer = header.AddComponent<MeshRenderer>();
        entity.headerEntity.headerUi.headerRenderer.material.color = entity.headerEntity.headerUi.inactiveColor;
        entity.headerEntity.title = Create("Title", header.transform, position + new Vector3(-5f, 5f, -0.05f)).AddComponent<TextMeshProUGUI>();
        entity.headerEntity.title.text = title;
        Create("FullScreenButton", header.transform, position + new Vector3(6f, 5.6f, -0.05f));
        Create("MenuButton", header.transform, position + new Vector3(7f, 5.6f, -0.05f));

        // The header's 16 by 0.8 hit box is a separate child, tagged and layered Header and offset
        // -0.1 on z. It spans y 4.6 to 5.4.
        GameObject headerCollider = Create("HeaderCollider", window.transform, position + new Vector3(0f, 5f, -0.1f));
        headerCollider.tag = "Header";
        headerCollider.layer = LayerMask.NameToLayer("Header");
        entity.headerCollider = headerCollider.AddComponent<BoxCollider>();
        entity.headerCollider.size = new Vector3(16f, 0.8f, 0.05f);

        entity.bodyPanel = Create("Body", window.transform, position);
        GameObject webview = Create("Webview", entity.bodyPanel.transform, position + new Vector3(0f, 0f, -0.1f));
        entity.webviewController = webview.AddComponent<WebviewController>();
        webview.AddComponent<WebViewPrefab>();
        // The view renderer starts disabled and is handed to WebviewController through its private
        // webviewPrefabView field.
        MeshRenderer view = Create("View", webview.transform, position).AddComponent<MeshRenderer>();
        view.enabled = false;
        SetField(entity.webviewController, "webviewPrefabView", view);
        GameObject content = Create("Content", webview.transform, position);
        GameObject webviewCollider = Create("Collider", content.transform, position + new Vector3(0f, 0f, -0.1f));
        webviewCollider.layer = LayerMask.NameToLayer("Webview");
        // The web view's hit box spans x -7.7 to 7.7 and y -4.2 to 4.2. That is exactly where the
        // side borders, from 7.7 outward, and the bottom border, from -4.2 down, begin.
        webviewCollider.AddComponent<BoxCollider>().size = new Vector3(15.4f, 8.4f, 0.05f);
        entity.webviewController.panelLoader = Create("Loader", webview.transform, position);
        GameObject spinnerScale = Create("LoaderScale", entity.webviewController.panelLoader.transform, position);
        Create("Spinner", spinnerScale.transform, position).AddComponent<MeshRenderer>();

        GameObject borders = Create("Borders", window.transform, position);
        // The order matches the Border enum from Top to BottomRight. All borders sit at z -0.15,
        // further toward -z than the header and web view colliders at -0.1. Top spans y 5.4 to
        // 5.8, just above the header collider, and each 0.8-wide corner overlaps the ends of its
        // two edges.
        entity.borders = new[]
        {
            CreateBorder("Top", borders, position, 0f, 5.6f, 16f, 0.4f),
            CreateBorder("Bottom", borders, position, 0f, -4.5f, 16f, 0.6f),
            CreateBorder("Left", borders, position, -8f, 0f, 0.6f, 9f),
            CreateBorder("Right", borders, position, 8f, 0f, 0.6f, 9f),
            CreateBorder("TopLeft", borders, position, -8f, 5.6f, 0.8f, 0.4f),
            CreateBorder("TopRight", borders, position, 8f, 5.6f, 0.8f, 0.4f),
            CreateBorder("BottomLeft", borders, position, -8f, -4.5f, 0.8f, 0.8f),
            CreateBorder("BottomRight", borders, position, 8f, -4.5f, 0.8f, 0.8f),
        };

        // The control strip hangs below the body at y -5.4, as a 4 by 0.8 hit box on the
        // ControlWindow layer.
        GameObject strip = Create("ControlWindow", window.transform, position + new Vector3(0f, -5.4f, -0.1f));
        strip.layer = LayerMask.NameToLayer("ControlWindow");
        strip.AddComponent<BoxCollider>().size = new Vector3(4f, 0.8f, 0.05f);
        entity.controlWindow = strip.AddComponent<ControlWindow>();
        entity.controlWindow.windowEntity = entity;
        entity.controlWindow.controlWindowUi = strip.AddComponent<ControlWindowUi>();
        entity.controlWindow.controlWindowUi.hoverButtons = Create("HoverButtons", strip.transform, strip.transform.position);
        entity.controlWindow.controlWindowUi.selectedButtons = Create("SelectedButtons", strip.transform, strip.transform.position);
        // The close button is a child of the selected group, so it is inactive whenever that group
        // is.
        entity.controlWindow.closeButton = Create("CloseButton", entity.controlWindow.controlWindowUi.selectedButtons.transform, strip.transform.position).AddComponent<Button>();
        // Both groups start inactive, matching ControlWindowUi's Default state.
        entity.controlWindow.controlWindowUi.hoverButtons.SetActive(false);
        entity.controlWindow.controlWindowUi.selectedButtons.SetActive(false);

        entity.canvas = Create("Canvas", window.transform, position).AddComponent<Canvas>();
        return window;
    }

    private static GameObject CreateBorder(string name, GameObject borders, Vector3 position, float x, float y, float width, float height)
    {
        // x and y are offsets from the window centre. The Border tag and layer tell these
        // colliders apart from the header, web view and strip colliders.
        GameObject border = Create(name, borders.transform, position + new Vector3(x, y, -0.15f));
        border.tag = "Border";
        border.layer = LayerMask.NameToLayer("Border");
        border.AddComponent<BoxCollider>().size = new Vector3(width, height, 0.05f);
        return border;
    }
    #endregion

    #region Interface
    private static void CreateUi(GameManager gameManager)
    {
        // The splash screen, homebar and dock each get their own root. The texts start at
        // "Loading", "0%", 50 for each sensitivity axis and "Invert: none".
        GameObject splash = Create("SplashScreen", null, Vector3.zero);
        gameManager.splashScreenController = splash.AddComponent<SplashScreenController>();
        gameManager.splashScreenController.loadingText = CreateText("LoadingText", splash, "Loading");
        gameManager.splashScreenController.versionText = CreateText("VersionText", splash, "");
        gameManager.splashScreenController.progressText = CreateText("ProgressText", splash, "0%");

        GameObject homebar = Create("Homebar", null, Vector3.zero);
        gameManager.homebarController = homebar.AddComponent<HomebarController>();
        SensitivityController sensitivity = homebar.AddComponent<SensitivityController>();
        gameManager.homebarController.sensitivityController = sensitivity;
        sensitivity.sensitivityXText = CreateText("SensitivityX", homebar, "50");
        sensitivity.sensitivityYText = CreateText("SensitivityY", homebar, "50");
        sensitivity.sensitivityZText = CreateText("SensitivityZ", homebar, "50");
        sensitivity.invertText = CreateText("Invert", homebar, "Invert: none");

        GameObject dock = Create("Dock", null, Vector3.zero);
        // The dock button prefab is a root Button with one text child. ContainerAppsController
        // copies it under the dock, activates it, writes the app name into that child and hooks
        // the root Button.
        GameObject button = Create("AppButton", null, Vector3.zero);
        button.AddComponent<Button>();
        CreateText("Label", button, "");
        EngineLoop.MakePrefab(button);
        gameManager.containerAppsController.buttonPrefab = button;
        gameManager.containerAppsController.dock = dock.transform;

        // The EventSystem routes pointer input to the UI buttons.
        Create("EventSystem", null, Vector3.zero).AddComponent<EventSystem>();
    }

    private static TextMeshProUGUI CreateText(string name, GameObject parent, string text)
    {
        // A label is placed at its parent's world position, so it sits on the parent with no
        // offset.
        TextMeshProUGUI label = Create(name, parent.transform, parent.transform.position).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }
    #endregion

    #region Samples
    private static void CreateSamples()
    {
        GameObject sample = Create("DropdownSample", null, Vector3.zero);
        DropdownSample dropdownSample = sample.AddComponent<DropdownSample>();
        SetField(dropdownSample, "text", CreateText("Result", sample, ""));
        SetField(dropdownSample, "dropdownWithoutPlaceholder", Create("Dropdown", sample.transform, Vector3.zero).AddComponent<TMP_Dropdown>());
        TMP_Dropdown withPlaceholder = Create("DropdownWithPlaceholder", sample.transform, Vector3.zero).AddComponent<TMP_Dropdown>();
        // The placeholder dropdown starts at value -1. The other dropdown keeps the TMP_Dropdown
        // default.
        withPlaceholder.value = -1;
        SetField(dropdownSample, "dropdownWithPlaceholder", withPlaceholder);
        // The submit button's click calls OnButtonClick, so `press SubmitButton` reaches the
        // sample the same way a click does.
        Create("SubmitButton", sample.transform, Vector3.zero).AddComponent<Button>().onClick.AddListener(dropdownSample.OnButtonClick);

        // The wheel floats at (40, 15, 60) without gravity. ScreenPrinter shows its spin once the
        // body turns.
        GameObject wheel = Create("Wheel", null, new Vector3(40f, 15f, 60f));
        Rigidbody wheelBody = wheel.AddComponent<Rigidbody>();
        wheelBody.useGravity = false;
        ExampleWheelController wheelController = wheel.AddComponent<ExampleWheelController>();
        wheelController.acceleration = 0.5f;
        wheelController.motionVectorRenderer = Create("MotionVectors", wheel.transform, wheel.transform.position).AddComponent<MeshRenderer>();
    }
    #endregion

    private static GameObject Create(string name, Transform parent, Vector3 position, Vector3? scale = null)
    {
        GameObject go = new GameObject(name);
        // The parent is set first and the world position after it, so position is always in world
        // space. Scale is local, so it multiplies with any parent's scale; a null parent leaves
        // the object a scene root.
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        go.transform.localScale = scale ?? Vector3.one;
        return go;
    }

    /// <summary>
    /// Sets a private [SerializeField] field, as the inspector does.
    /// </summary>
    private static void SetField(object target, string field, object value)
    {
        // The field is looked up by its exact name on the target's runtime type, public or
        // private, instance fields only.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
