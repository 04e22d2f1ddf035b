/// <summary>
/// Names two input sources, Trackpad and Mouse, as enum values.
/// </summary>
public enum InputState
{
    Trackpad,
    Mouse
}
