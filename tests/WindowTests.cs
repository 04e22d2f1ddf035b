// Windows, camera and input, run through the player's commands.
using System;
using UnityEngine;
using Xunit;

namespace Tests;

public class WindowTests
{
    [Fact]
    public void RightDragPansWithInertiaAndWheelZoomsUntilTheWindow()
    {
        using Session session = new Session(mouse: true, withBackend: false);
        // This session has mouse input; the tests below without it drive the rig through trackpad
        // pan and zoom commands.
        Transform rig = session.Game.cameraController.transform;
        (float start, float released) = Drag(session, 1400);
        // At default sensitivity, dragging right from 1000 to 1400 moves the rig 4.4 left before
        // release. Half a second after release it has moved at least another 0.5, from inertia.
        Assert.Equal(-4.4f, released - start, 1);
        session.Run("wait 0.5");
        Assert.True(rig.position.x < released - 0.5f, "inertia after release");

        session.Game.homebarController.sensitivityController.invertXYZ = Tuple.Create(true, false, false);
        session.Game.homebarController.sensitivityController.sensitivity = Tuple.Create(25f, 50f, 50f);
        (start, released) = Drag(session, 1400);
        // Inverting x and lowering the x sensitivity from 50 to 25 turns -4.4 into +2.2: the sign
        // flips and the size halves.
        Assert.Equal(2.2f, released - start, 1);

        session.Run("mouse 960 540", "down right");
        // A downward drag from y 560 to 1060 in steps of 50 leaves the rig at y 10, checked to two
        // decimals.
        for (int y = 560; y <= 1060; y += 50)
        {
            session.Run($"mouse 960 {y}");
        }
        session.Run("up right", "wait 1");
        Assert.Equal(10f, rig.position.y, 2);

        // After a teleport to (0, 15, 0), ten wheel steps bring z to between 28.5 and 29.89. That
        // is short of z 30, where the Portfolio window opens in the other tests.
        session.Game.cameraController.TeleportTo(new Vector3(0f, 15f, 0f));
        for (int i = 0; i < 10; i++)
        {
            session.Run("scroll 120", "wait 0.2");
        }
        Assert.InRange(rig.position.z, 28.5f, 29.89f);
    }

    /// <summary>
    /// A right-button drag from the middle of the screen to x; where the rig was when it started and just before the release.
    /// </summary>
    private static (float start, float end) Drag(Session session, int x)
    {
        Transform rig = session.Game.cameraController.transform;
        // The short wait after pressing means start is read once the press has taken effect. The
        // pointer then jumps from 960 to 1000 and moves in steps of 40; for x 1400 that is eleven
        // moves.
        session.Run("mouse 960 540", "down right", "wait 0.1");
        float start = rig.position.x;
        for (int step = 1000; step <= x; step += 40)
        {
            session.Run($"mouse {step} 540");
        }
        // end is read after a short wait but before the release, so inertia that follows the
        // release is not included.
        session.Run("wait 0.1");
        float end = rig.position.x;
        session.Run("up right");
        return (start, end);
    }

    [Fact]
    public void TrackpadPanAndZoomMoveTheRig()
    {
        using Session session = new Session(withBackend: false);
        Transform rig = session.Game.cameraController.transform;
        session.Run("mouse 10 10", "pan 10 0", "wait 1");
        // A trackpad pan of 10 moves the rig 5 in x.
        Assert.Equal(5f, rig.position.x, 1);
        session.Run("zoom 0.05", "wait 1", "zoom 0", "wait 0.5");
        // A one-second zoom of 0.05 moves it 5 in z and leaves x where it was.
        Assert.Equal(5f, rig.position.z, 1);
        Assert.Equal(5f, rig.position.x, 1);
    }

    [Fact]
    public void EscapeWithNoActiveWindowChangesNothing()
    {
        using Session session = new Session(withBackend: false);
        // The wait lets the scene settle, so the comparison shows only the effect of Escape.
        session.Run("mouse 10 10", "wait 1.5");
        string before = session.Scene();
        session.Run("key Escape", "wait 0.5");
        Assert.Equal(before, session.Scene());
    }

    [Fact]
    public void HoveringTheControlStripShowsItsButtons()
    {
        using Session session = new Session(withBackend: false);
        ControlWindowUi strip = session.Game.instantiateWindowController.tutorialWindow.controlWindow.controlWindowUi;
        // MouseAt turns the strip's world position into a mouse command. Hovering it sets Hovered
        // and shows its buttons, and moving away resets both.
        session.Run(session.MouseAt(strip.transform.position), "wait 0.1");
        Assert.Equal(ControlWindowState.Hovered, strip.controlWindowState);
        Assert.True(strip.hoverButtons.activeSelf);
        session.Run("mouse 10 10", "wait 0.1");
        Assert.Equal(ControlWindowState.Default, strip.controlWindowState);
        Assert.False(strip.hoverButtons.activeSelf);

        // A second window is added at (20, 15, 30). Moving the pointer from the first strip to the
        // other's leaves only the second one hovered.
        session.Game.instantiateWindowController.InstantiateApp("", "", "Other", "", new Vector3(20f, 15f, 30f));
        ControlWindowUi other = GameObject.Find("Other").GetComponent<WindowEntity>().controlWindow.controlWindowUi;
        session.Run(session.MouseAt(strip.transform.position), session.MouseAt(other.transform.position), "wait 0.1");
        Assert.Equal(ControlWindowState.Default, strip.controlWindowState);
        Assert.Equal(ControlWindowState.Hovered, other.controlWindowState);

        // This object is on the ControlWindow layer and carries only a BoxCollider, with no window
        // parts. Hovering it must not log a NullReferenceException.
        GameObject plain = new GameObject("Plain");
        plain.layer = LayerMask.NameToLayer("ControlWindow");
        plain.AddComponent<BoxCollider>();
        plain.transform.position = new Vector3(-20f, 9.6f, 29.9f);
        session.Run(session.MouseAt(plain.transform.position), "wait 0.1");
        Assert.DoesNotContain("NullReferenceException", session.Log);
    }

    [Fact]
    public void MouseActivatesDragsAndNavigatesAWindow()
    {
        using Session session = new Session(mouse: true);
        WindowEntity portfolio = StartUpTests.OpenPortfolio(session);
        HeaderUi header = portfolio.headerEntity.headerUi;
        // A click on the header followed by 0.6 seconds makes the window active. The header
        // colours are compared as strings.
        session.Run(session.MouseAt(portfolio.headerCollider.transform.position), "down left", "up left", "wait 0.6");
        Assert.Same(portfolio, session.Game.mouseWindowRules.activeWindow);
        Assert.Equal(header.activeColor.ToString(), header.headerRenderer.material.color.ToString());
        Assert.True(portfolio.controlWindow.controlWindowUi.selectedButtons.activeSelf);

        // Dragging the header toward the right edge, up to x 1880, carries the window past x 15,
        // and the camera follows it.
        session.Run("down left");
        for (int x = 1000; x <= 1880; x += 40)
        {
            session.Run($"mouse {x} 696");
        }
        session.Run("wait 0.5", "up left");
        Assert.True(portfolio.transform.position.x > 15f, "the window follows the pointer: " + portfolio.transform.position);
        Assert.True(session.Game.cameraController.transform.position.x > 0.5f, "the camera follows near the edge");
        // Escape deactivates the window and restores the inactive colour, and the new x is then
        // saved to the backend.
        session.Run("key Escape");
        session.Until(() => session.Game.mouseWindowRules.activeWindow == null);
        Assert.Equal(header.inactiveColor.ToString(), header.headerRenderer.material.color.ToString());
        session.Until(() => session.PortfolioEntries()[0].GetProperty("props").GetProperty("position")[0].GetSingle() > 15f);

        // Two clicks in a row on the header make a double click. The wheel then moves the window
        // back in z, and a click elsewhere ends the mode and saves the new z.
        session.Run(session.MouseAt(portfolio.headerCollider.transform.position), "down left", "up left", "down left", "up left");
        Assert.True(session.Game.mouseWindowRules.isDoubleClick);
        float z = portfolio.transform.position.z;
        session.Run("scroll 120", "wait 0.5");
        Assert.True(portfolio.transform.position.z < z - 1f, "the wheel moves the window");
        session.Run("mouse 5 5", "down left", "up left");
        session.Until(() => !session.Game.mouseWindowRules.isDoubleClick);
        session.Until(() => session.PortfolioEntries()[0].GetProperty("props").GetProperty("position")[2].GetSingle() < z - 1f);
    }

    [Fact]
    public void TrackpadDoubleTapLetsPanAndZoomMoveAWindow()
    {
        using Session session = new Session();
        WindowEntity portfolio = StartUpTests.OpenPortfolio(session);
        // After a double tap, a pan of 10 moves the window from x 0 to 2.5 and a zoom of 0.05
        // moves it from z 30 to 27.5. The camera stays at (0, 15, 0).
        session.Run(session.MouseAt(portfolio.headerCollider.transform.position), "down left", "up left", "down left", "up left", "wait 0.6");
        Assert.True(session.Game.trackpadWindowRules.isDoubleTap);
        session.Run("pan 10 0", "wait 1");
        Assert.Equal(2.5f, portfolio.transform.position.x, 1);
        session.Run("zoom 0.05", "wait 1");
        Assert.Equal(27.5f, portfolio.transform.position.z, 1);
        Assert.Equal(new Vector3(0f, 15f, 0f), session.Game.cameraController.transform.position);
        session.Run("zoom 0", "key Escape");
        session.Until(() => session.Game.trackpadWindowRules.activeWindow == null);
        session.Until(() => session.PortfolioEntries()[0].GetProperty("props").GetProperty("position")[0].GetSingle() > 2f);
    }

    [Fact]
    public void DraggingABorderResizesWithinThePortfolioLimits()
    {
        using Session session = new Session();
        WindowEntity portfolio = StartUpTests.OpenPortfolio(session);
        // Hovering borders[3] shows the "Right" cursor.
        session.Run(session.MouseAt(portfolio.borders[3].transform.position), "wait 0.1");
        Assert.Equal("Right", Cursor.current.name);
        session.Run("down left", "mouse 1300 540", "mouse 1500 540", "wait 0.2");
        // Dragging outward grows the x scale to between 1.5 and 3, while the y scale stays at 1.5.
        Assert.InRange(portfolio.transform.localScale.x, 1.5f, 3f);
        Assert.Equal(1.5f, portfolio.transform.localScale.y);
        // Dragging back inward stops the x scale at 1.5. Once the button is released, moving the
        // pointer no longer resizes.
        session.Run("mouse 900 540", "mouse 600 540", "wait 0.2", "up left", "mouse 1500 540", "wait 0.5");
        Assert.Equal(1.5f, portfolio.transform.localScale.x, 3);
        Transform lastButton = portfolio.headerEntity.transform.GetChild(portfolio.headerEntity.transform.childCount - 1);
        // The top border lines up in y with the header's last child.
        Assert.Equal(lastButton.position.y, portfolio.borders[0].transform.position.y, 3);
        Assert.Equal("(1280, 720)", portfolio.webviewController.webViewPrefab.WebView.Size.ToString());
        session.Until(() => session.PortfolioEntries()[0].GetProperty("props").GetProperty("size")[0].GetSingle() == 1.5f);
    }

    [Fact]
    public void NewWindowShowsTheLoaderUntilItsPageLoads()
    {
        using Session session = new Session();
        // Half a second in, the tutorial's border parent is hidden and its webview is shown. After
        // another second the webview is hidden as well.
        WindowEntity tutorial = session.Game.instantiateWindowController.tutorialWindow;
        session.Run("wait 0.5");
        Assert.False(tutorial.borders[0].transform.parent.gameObject.activeSelf);
        Assert.True(tutorial.webviewController.gameObject.activeSelf);
        session.Run("wait 1");
        Assert.False(tutorial.webviewController.gameObject.activeSelf);

        session.StartedUp();
        session.Run("press Portfolio", "wait 0.2");
        WebviewController webview = session.Game.activeWindow.webviewController;
        // The spinner is the loader's first grandchild. Its rotation differs between two readings
        // 0.2 seconds apart while the loader is still showing.
        Transform spinner = webview.panelLoader.transform.GetChild(0).GetChild(0);
        string turned = spinner.localRotation.ToString();
        session.Run("wait 0.2");
        Assert.True(webview.panelLoader.activeSelf);
        Assert.NotEqual(turned, spinner.localRotation.ToString());
        // The loader hides once the page has loaded, and the view then sits at (0, 15, 30).
        session.Until(() => !webview.panelLoader.activeSelf);
        Assert.Contains("View at (0.00, 15.00, 30.00) scale (1.00, 1.00, 1.00) colour", session.Scene());
    }
}
