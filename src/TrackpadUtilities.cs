/*
 * Reads the trackpad plugin's pan deltas and zoom step once a frame while it runs, turns them into
 * target positions for the camera rig or a window, and starts or stops the plugin. While the plugin
 * is stopped the gestures go to the page and all three values stay 0.
 */
using System.Collections;
using UnityEngine;

#region Trackpad Utilities
public class TrackpadUtilities : MonoBehaviour
{
    /// <summary>
    /// A zoom step taken as a scroll velocity (×1000, as CameraController does) for one 0.02 s
    /// physics step: a step of 0.05 gives 1 unit per unit of speed and of the z factor.
    /// </summary>
    private const float zoomStepScale = 1000f * 0.02f;

    public float zoom;
    public float panDeltaX;
    public float panDeltaY;

    /// <summary>
    /// Units per pan delta. With the camera's factor of 2 at sensitivity 50, `pan 10 0` moves the
    /// rig 5 units and a 200 px right-mouse drag about 2 units; a window pans 2.5 units.
    /// </summary>
    public float panSpeed = 0.25f;
    /// <summary>
    /// At sensitivity 50 a zoom step of 0.05 moves the rig 5 units and a window 2.5. The wheel uses
    /// it too: a 120 notch moves the rig about 4 units, since its target restarts from its position
    /// every frame, and a navigated window about 13.
    /// </summary>
    public float trackpadZoomSpeed = 2.5f;

    void Update()
    {
        if (TrackpadPlugin.IsRunning)
        {
            zoom = TrackpadPlugin.ReadZoom();
            TrackpadPlugin.ReadPan(out panDeltaX, out panDeltaY);
        }
        else
        {
            zoom = 0f;
            panDeltaX = 0f;
            panDeltaY = 0f;
        }
    }

    /// <summary>
    /// For a pan, the target's position moved along its right and up axes, so a positive delta
    /// moves the camera rig or window right or up. For a zoom, an offset along the target's
    /// -forward: the camera subtracts it and moves forward on a positive step, a window adds it and
    /// comes toward the camera.
    /// </summary>
    public Vector3 GetTargetPosition(bool isPan, float lastZoom, GameObject target, float x, float y, float z)
    {
        if (isPan)
        {
            Vector3 pan = target.transform.right * panDeltaX * x + target.transform.up * panDeltaY * y;
            return target.transform.position + pan * panSpeed;
        }

        return -target.transform.forward * zoom * zoomStepScale * trackpadZoomSpeed * z;
    }

    public IEnumerator SetTrackpadPluginRunningState(bool running, float delay = 0f)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        if (running)
        {
            TrackpadPlugin.Start();
        }
        else
        {
            TrackpadPlugin.Stop();
        }
    }
}
#endregion
