// Start-up, loading and saving, run through the player's commands against the backend replacement.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace Tests;

public class StartUpTests
{
    [Fact]
    public void FirstStartInstallsStartsAndSavesTheWorkspace()
    {
        using Session session = new Session();
        SplashScreenController splash = session.Game.splashScreenController;
        HashSet<string> shown = new HashSet<string>();
        session.Until(() =>
        {
            shown.Add(splash.loadingText.text + " | " + splash.progressText.text);
            return session.Game.initHttp.appInstallationStates == AppInstallationStates.Ready;
        }, 40f);

        Assert.Contains(shown, s => s.StartsWith("Installing Portfolio | ") && s != "Installing Portfolio | 0%");
        Assert.Contains("Initializing Portfolio App | 100%", shown);
        Assert.Contains(shown, s => s.StartsWith("Starting "));
        Assert.False(splash.gameObject.activeSelf);
        string screen = session.Scene();
        Assert.Contains("Label at", screen);
        Assert.Contains("text \"Portfolio\"", screen);
        Assert.DoesNotContain("LoadingText", screen);

        JsonElement workspace = session.Workspace();
        Assert.Equal("[{\"invert_xyz\":[false,false,false],\"sensitivity\":[50,50,50]}]", workspace.GetProperty("settings").GetRawText());
        Assert.Equal("tutorialguid", workspace.GetProperty("windows")[0].GetProperty("id").GetString());
    }
}
