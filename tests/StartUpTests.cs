// Start-up, loading and saving, run through the player's commands against the backend replacement.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// These tests run against the backend replacement. OpenPortfolio, Windows and Relay at the end are
/// also used by WindowTests.
/// </summary>
public class StartUpTests
{
    [Fact]
    public void FirstStartInstallsStartsAndSavesTheWorkspace()
    {
        using Session session = new Session();
        SplashScreenController splash = session.Game.splashScreenController;
        HashSet<string> shown = new HashSet<string>();
        // The condition is checked over and over while the engine runs, so every check samples the
        // splash texts. The set keeps each distinct text and progress pair only once.
        session.Until(() =>
        {
            shown.Add(splash.loadingText.text + " | " + splash.progressText.text);
            return session.Game.initHttp.appInstallationStates == AppInstallationStates.Ready;
        }, 40f);

        // The check needs an Installing stage with progress other than 0%, not just the first
        // frame of that stage.
        Assert.Contains(shown, s => s.StartsWith("Installing Portfolio | ") && s != "Installing Portfolio | 0%");
        Assert.Contains("Initializing Portfolio App | 100%", shown);
        Assert.Contains(shown, s => s.StartsWith("Starting "));
        Assert.False(splash.gameObject.activeSelf);
        string screen = session.Scene();
        Assert.Contains("Label at", screen);
        Assert.Contains("text \"Portfolio\"", screen);
        Assert.DoesNotContain("LoadingText", screen);

        JsonElement workspace = session.Workspace();
        // After a first start, the saved settings hold no inverted axis and a sensitivity of 50 on
        // each axis. The first window is the tutorial.
        Assert.Equal("[{\"invert_xyz\":[false,false,false],\"sensitivity\":[50,50,50]}]", workspace.GetProperty("settings").GetRawText());
        Assert.Equal("tutorialguid", workspace.GetProperty("windows")[0].GetProperty("id").GetString());
        Assert.Equal(Session.PortfolioId, session.Game.initHttp.portfolioId);

        WebSocketClient client = session.Game.initHttp._webSocketClient;
        // A download_progress notice fed straight into the client updates the splash percentage,
        // here for another app's name and after the splash is already hidden.
        client.HandleDownloadProgress(JsonSerializer.Deserialize<JsonRpcWebsocketResponse>("{\"method\":\"download_progress\",\"params\":{\"result\":{\"app_name\":\"notes\",\"percentage\":40,\"status\":\"InProgress\"}}}"));
        Assert.Equal("40%", splash.progressText.text);
        int connects = Regex.Matches(session.Log, "WebSocket connected successfully").Count;
        client.Disconnect();
        session.Run("wait 1");
        // The connection messages are counted, the client is disconnected, and a second passes. An
        // unchanged count shows that no new connection followed.
        Assert.Equal(connects, Regex.Matches(session.Log, "WebSocket connected successfully").Count);
    }

    [Fact]
    public void StartUpWaitsForALateBackend()
    {
        using Session session = new Session(withBackend: false);
        // With no backend, four seconds is long enough for a retry message, and the installation
        // state stays at its enum default.
        session.Run("wait 4");
        Assert.Contains("Retrying in", session.Log);
        Assert.Equal(default, session.Game.initHttp.appInstallationStates);
        Task failed = session.Game.persistencyManager.queueHttpController.QueueGetWorkspaceRequest();
        // The queued workspace request has to finish even though no backend answers. Only
        // IsCompleted is checked, not success.
        session.Until(() => failed.IsCompleted);

        // Starting the backend later is enough for the same scene to finish starting up.
        session.StartBackend();
        session.StartedUp();
        Assert.NotNull(session.Game.initHttp.workspaces);
        OpenPortfolio(session);
    }

    [Fact]
    public void PortfolioButtonOpensASavedWindowThatTheNextStartRestores()
    {
        using Session session = new Session();
        WindowEntity portfolio = OpenPortfolio(session);
        Assert.True(portfolio.isPortfolio);
        Assert.Equal(new Vector3(0f, 15f, 30f), portfolio.transform.position);
        Assert.Equal("http://127.0.0.1:5290/apps/portfolio", portfolio.webviewController.webViewPrefab.WebView.Url);
        Assert.Equal(new Vector2Int(1920, 1080).ToString(), portfolio.webviewController.webViewPrefab.WebView.Size.ToString());

        // Opening Chart through the backend is reflected in the Portfolio's saved props once they
        // list exactly one window.
        Relay(session, "Chart", "OPEN", true);
        session.Until(() => session.PortfolioEntries()[0].GetProperty("props").GetProperty("windows").GetArrayLength() == 1);
        JsonElement workspace = session.Workspace();
        // The settings and the Portfolio position are changed through the backend, as another
        // client would do, before the program starts again.
        session.Call("app_update_workspace", new { workspace = new { id = workspace.GetProperty("id").GetString(), settings = new[] { new { invert_xyz = new[] { true, false, false }, sensitivity = new[] { 25f, 75f, 50f } } } } });
        session.Call("app_update_state", new { app = new { id = Session.PortfolioId, workspace_id = workspace.GetProperty("id").GetString(), window_position = new[] { 0.5f, 15f, 30f } } });

        session.Restart();
        session.StartedUp();
        SensitivityController sensitivity = session.Game.homebarController.sensitivityController;
        // After the restart, the sensitivity is loaded as 25, 75, 50 with x inverted, and the y
        // field shows "75".
        Assert.Equal(new System.Tuple<float, float, float>(25f, 75f, 50f), sensitivity.sensitivity);
        Assert.True(sensitivity.invertXYZ.Item1);
        Assert.Equal("75", sensitivity.sensitivityYText.text);
        WindowEntity restored = Windows(session).Single(w => w.isPortfolio);
        Assert.Equal(new Vector3(0f, 15f, 30f), restored.transform.position);
        Assert.Equal("Chart", Windows(session).Single(w => w.isActionWindow).name);
    }

    [Fact]
    public void PortfolioNoticesOpenAndCloseActionWindows()
    {
        using Session session = new Session();
        WindowEntity portfolio = OpenPortfolio(session);
        session.Run("mouse 960 540");

        Relay(session, "INIT", "INIT", true);
        // The INIT notice sets the Portfolio's websocket id to "ws-INIT", the id Relay builds from
        // the title.
        session.Until(() => portfolio.websocketId == "ws-INIT");
        Relay(session, "Chart", "OPEN", true);
        session.Until(() => Windows(session).Any(w => w.isActionWindow));
        session.Run("wait 3");
        // Three seconds after Chart opened, a second OPEN for Chart adds no copy. A Table whose
        // address runs past 1200 characters opens beside it.
        Relay(session, "Chart", "OPEN", true);
        Relay(session, "Table", "OPEN", true, "http://127.0.0.1:5290/table?" + new string('q', 1200));
        session.Until(() => Windows(session).Count(w => w.isActionWindow) == 2);
        session.Run("wait 1");
        // One second later there are still exactly two action windows.
        Assert.Equal(2, Windows(session).Count(w => w.isActionWindow));
        // Chart is placed at the Portfolio's (0, 15, 30) plus Relay's coordinates (2, 1, 0), which
        // gives (2, 16, 30).
        Assert.Equal(new Vector3(2f, 16f, 30f), Windows(session).First(w => w.name == "Chart").transform.position);

        // OPEN with active false closes only the window with that title.
        Relay(session, "Chart", "OPEN", false);
        session.Until(() => Windows(session).Count(w => w.isActionWindow) == 1);
        Assert.Equal("Table", Windows(session).Single(w => w.isActionWindow).name);
        Relay(session, "Chart", "OPEN", true);
        session.Until(() => Windows(session).Count(w => w.isActionWindow) == 2);
        Relay(session, "", "SEARCH", true);
        // SEARCH with an empty title removes both action windows and leaves the Portfolio alone.
        session.Until(() => Windows(session).Length == 1);

        Relay(session, "", "CLOSE", true);
        session.Until(() => Windows(session).Length == 0);
        // CLOSE removes the Portfolio too and sets its saved status to 1, so the restarted program
        // restores no window.
        session.Until(() => session.PortfolioEntries()[0].GetProperty("props").GetProperty("status").GetInt32() == 1);
        session.Restart();
        session.StartedUp();
        Assert.Empty(Windows(session));
    }

    [Fact]
    public void NavigationSavesTheNewAddress()
    {
        using Session session = new Session();
        WindowEntity portfolio = OpenPortfolio(session);
        // Navigating the Portfolio's webview directly is enough for the saved url to follow it.
        portfolio.webviewController.webViewPrefab.WebView.LoadUrl("http://127.0.0.1:5290/apps/portfolio/search");
        session.Until(() => session.PortfolioEntries()[0].GetProperty("props").GetProperty("url").GetString().EndsWith("/search"));

        Relay(session, "Chart", "OPEN", true, contentResolution: new[] { 2560, 1440 });
        session.Until(() => Windows(session).Any(w => w.isActionWindow && w.webviewController.contentResolution.Length == 2));
        WindowEntity chart = Windows(session).Single(w => w.isActionWindow);
        chart.webviewController.webViewPrefab.WebView.LoadUrl("http://127.0.0.1:5290/Chart/week");
        // The 2560x1440 content resolution sent with OPEN is still held after the chart window
        // navigates.
        Assert.Equal(new[] { 2560, 1440 }, chart.windowSettings.contentResolution);
    }

    [Fact]
    public void NoticeWithoutParamsChangesNothing()
    {
        using Session session = new Session();
        WindowEntity portfolio = OpenPortfolio(session);
        string before = session.Scene();
        session.Call("portfolio_action", null);
        // A portfolio_action with null params is logged as an invalid payload. One second later
        // the scene dump is identical to the one taken before.
        session.Until(() => session.Log.Contains("Invalid response payload"));
        session.Run("wait 1");
        Assert.Equal(before, session.Scene());
    }

    internal static WindowEntity OpenPortfolio(Session session)
    {
        session.StartedUp();
        // Pressing the Portfolio button makes the new window active. The helper returns once the
        // backend holds exactly one saved entry.
        session.Run("press Portfolio");
        WindowEntity portfolio = session.Game.activeWindow;
        session.Until(() => session.PortfolioEntries().GetArrayLength() == 1);
        return portfolio;
    }

    internal static WindowEntity[] Windows(Session session)
    {
        // Only direct children of the main workspace are considered. Inactive objects and any name
        // containing "Tutorial" are skipped, so the tutorial window is never counted.
        return session.Game.instantiateWindowController.mainWorkspace.transform.Cast<Transform>()
            .Select(child => child.GetComponent<WindowEntity>())
            .Where(window => window != null && window.gameObject.activeSelf && !window.name.Contains("Tutorial")).ToArray();
    }

    internal static void Relay(Session session, string title, string action, bool active, string url = null, int[] contentResolution = null)
    {
        // The id is "ws-" plus the title. The position offset is (2, 1, 0) and the size (1, 1, 1).
        // Resolution defaults to 1920x1080, and the url defaults to the backend address plus the
        // title.
        session.Call("portfolio_action", new { title, action, id = "ws-" + title, active, coordinates = new[] { 2f, 1f, 0f }, size = new[] { 1f, 1f, 1f }, content_resolution = contentResolution ?? new[] { 1920, 1080 }, type = "web", url = url ?? "http://127.0.0.1:5290/" + title });
    }
}
