// Portals and the two sample scripts, run through the player's commands.
using UnityEngine;
using Xunit;

namespace Tests;

public class PortalTests
{
    [Fact]
    public void ZoomingThroughThePortalTeleportsToTheOtherWorkspaceAndBack()
    {
        using Session session = new Session(withBackend: false);
        // Each test here builds its own Session with no backend, so only the scene, the camera rig
        // and the player's commands take part.
        Transform rig = session.Game.cameraController.transform;
        WorkspaceController workspaces = session.Game.workspaceController;
        GameObject main = workspaces.currentWorkspace;
        // The pointer is parked in a corner first, then a pan and a forward zoom carry the rig
        // through the portal. "zoom 0" stops the zoom so the rig settles before the checks.
        session.Run("mouse 10 10", "pan -50 0", "wait 1", "zoom 0.5", "wait 2", "zoom 0", "wait 0.5");
        GameObject other = workspaces.currentWorkspace;
        Assert.NotSame(main, other);
        // Precision 0 rounds to whole units, so x must come out at 2000 in the other workspace,
        // with z somewhere between 5 and 8.
        Assert.Equal(2000f, rig.position.x, 0);
        Assert.InRange(rig.position.z, 5f, 8f);

        session.Run("pan 0 -100", "wait 1");
        Assert.Equal(5f, rig.position.y, 1);
        session.Run("pan 4 16", "wait 1");
        Vector3 left = rig.position;
        // A backward zoom goes out through the portal again. The rig lands at the fixed point
        // (-25, 15, 30) in the main workspace, whatever x and y it had before.
        session.Run("zoom -0.5", "wait 2", "zoom 0", "wait 0.5");
        Assert.Same(main, workspaces.currentWorkspace);
        Assert.Equal(new Vector3(-25f, 15f, 30f), rig.position);

        // From (-25, 15, 30) a smaller forward zoom is enough to re-enter. The x and y held in the
        // other workspace before leaving are restored.
        session.Run("zoom 0.15", "wait 2", "zoom 0", "wait 0.5");
        Assert.Same(other, workspaces.currentWorkspace);
        Assert.Equal(left.x, rig.position.x, 0);
        Assert.Equal(left.y, rig.position.y, 0);
    }

    [Fact]
    public void PortalCameraFollowsThePlayerAndFillsTheTexture()
    {
        using Session session = new Session(withBackend: false);
        PortalCamera portalCamera = Object.FindFirstObjectByType<PortalCamera>();
        session.Run("mouse 10 10", "wait 0.2");
        // Panning 10 moves the portal camera from x 2025 to 2030. That is the same ratio of 5 per
        // 10 that the rig shows in TrackpadPanAndZoomMoveTheRig.
        Assert.Equal(new Vector3(2025f, 15f, -40f), portalCamera.transform.position);
        session.Run("pan 10 0", "wait 1");
        Assert.Equal(2030f, portalCamera.transform.position.x, 1);
        Assert.Contains("PortalPlane at (-25.00, 15.00, 40.00) scale (8.00, 8.00, 0.01) colour RGBA(1.000, 1.000, 1.000, 1.000) texture 1920x1080", session.Scene());
        // The portal plane's material must hold the very render texture the portal camera draws
        // into, compared by reference.
        Assert.Same(portalCamera.GetComponent<Camera>().targetTexture, Object.FindFirstObjectByType<PortalEntity>().portalRenderer.material.mainTexture);
    }

    [Fact]
    public void DropdownSampleShowsTheSelectionOrAnError()
    {
        using Session session = new Session(withBackend: false);
        // Submitting with nothing chosen shows the error. Picking options 1 and 2 and submitting
        // again lists both values joined by " - ".
        session.Run("press SubmitButton");
        Assert.Contains("text \"Error: Please make a selection\"", session.Scene());
        session.Run("select Dropdown 1", "select DropdownWithPlaceholder 2", "press SubmitButton");
        Assert.Contains("text \"Selected values:\\n1 - 2\"", session.Scene());
    }

    [Fact]
    public void ArrowKeysSpinTheWheelAndDriveItsMotionAmount()
    {
        using Session session = new Session(withBackend: false);
        // A one-second hold of UpArrow sets _MotionAmount to 0.25 and spins the wheel negatively
        // about x. A 2.5-second hold of DownArrow flips the sign of both.
        session.Run("hold UpArrow", "wait 1");
        Assert.Contains("_MotionAmount=0.25", session.Scene());
        Assert.True(Object.FindFirstObjectByType<ExampleWheelController>().GetComponent<Rigidbody>().angularVelocity.x < -25f);
        session.Run("release UpArrow", "hold DownArrow", "wait 2.5");
        Assert.Contains("_MotionAmount=-0.25", session.Scene());
        Assert.True(Object.FindFirstObjectByType<ExampleWheelController>().GetComponent<Rigidbody>().angularVelocity.x > 25f);
    }
}
