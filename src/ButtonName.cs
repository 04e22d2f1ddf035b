/// <summary>
/// Names buttons by kind; Portal is its only value.
/// </summary>
public enum ButtonName
{
    Portal
}
