/// <summary>
/// A window kind enumeration whose only member is App.
/// </summary>
public enum WindowType
{
    App
}
