/*
 * Serializable record of a window's workspace, app, id, address, title, placement and page
 * resolution.
 */
using System;

[Serializable]
public class WindowSettings
{
    public string workspaceId;
    public string appId;
    public string guid;
    public string url;
    public string title;
    public float[] position;
    public float[] scale;
    public int[] contentResolution;
}
