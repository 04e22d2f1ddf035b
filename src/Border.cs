/*
 * The side of a window that a border collider resizes. The order gives the cursor index: None is
 * the default cursor, Top to BottomRight are cursors 1 to 8.
 */
public enum Border
{
    None = 0,
    Top,
    Bottom,
    Left,
    Right,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
