/// <summary>
/// Three zoom states, ZoomIn, ZoomOut and ZoomIdle, as plain enum values.
/// </summary>
public enum ZoomState
{
    ZoomIn,
    ZoomOut,
    ZoomIdle
}
