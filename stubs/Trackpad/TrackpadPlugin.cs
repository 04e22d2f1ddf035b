/*
 * Stand-in for the native trackpad gesture plugin (a device). While it runs it keeps the latest
 * two-finger pan deltas and pinch zoom step, which the player's `pan` and `zoom` commands feed;
 * a pan is read once and then cleared, a pinch holds its step until the next one (`zoom 0` ends it).
 * Gestures that arrive while it is stopped go to the page, so
 * they are dropped here.
 */
public static class TrackpadPlugin
{
    private static readonly object gate = new object();
    private static bool isRunning;
    private static float panDeltaX;
    private static float panDeltaY;
    private static float zoomStep;

    public static bool IsRunning
    {
        get
        {
            lock (gate)
            {
                return isRunning;
            }
        }
    }

    public static void Start()
    {
        lock (gate)
        {
            isRunning = true;
        }
    }

    public static void Stop()
    {
        lock (gate)
        {
            isRunning = false;
            Clear();
        }
    }

    public static void Pan(float dx, float dy)
    {
        lock (gate)
        {
            if (isRunning)
            {
                panDeltaX = dx;
                panDeltaY = dy;
            }
        }
    }

    public static void Zoom(float step)
    {
        lock (gate)
        {
            if (isRunning)
            {
                zoomStep = step;
            }
        }
    }

    public static void ReadPan(out float dx, out float dy)
    {
        lock (gate)
        {
            dx = panDeltaX;
            dy = panDeltaY;
            panDeltaX = 0f;
            panDeltaY = 0f;
        }
    }

    public static float ReadZoom()
    {
        lock (gate)
        {
            return zoomStep;
        }
    }

    /// <summary>
    /// Stopped, with nothing pending, as at launch.
    /// </summary>
    public static void Reset()
    {
        lock (gate)
        {
            isRunning = false;
            Clear();
        }
    }

    private static void Clear()
    {
        panDeltaX = 0f;
        panDeltaY = 0f;
        zoomStep = 0f;
    }
}
