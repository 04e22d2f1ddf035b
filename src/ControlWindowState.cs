/// <summary>
/// The three states for which ControlWindowUi shows its strip's button groups.
/// </summary>
public enum ControlWindowState
{
    Default,
    Hovered,
    Selected
}
