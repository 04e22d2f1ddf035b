/*
 * Sets the pointer: 0 the default arrow, 1 to 8 the resize cursor of each Border side, 9 the move
 * cursor. The textures are blank placeholders named after their cursor.
 */
using UnityEngine;

#region Cursor Controller
public class CursorController : MonoBehaviour
{
    private const int cursorSize = 32;
    private const int moveCursorIndex = 9;

    public bool isDefaultCursor = true;

    private Texture2D[] cursorTextures;
    private int currentIndex = -1;

    public void SetCursorImage(int index)
    {
        if (index == currentIndex || index < 0 || index > moveCursorIndex)
        {
            return;
        }

        if (cursorTextures == null)
        {
            cursorTextures = CreateCursorTextures();
        }

        // The arrow points from its corner; the resize and move cursors from their centre.
        Vector2 hotspot = index == 0 ? Vector2.zero : new Vector2(cursorSize / 2f, cursorSize / 2f);
        Cursor.SetCursor(cursorTextures[index], hotspot, CursorMode.Auto);

        currentIndex = index;
        isDefaultCursor = index == 0;
    }

    private Texture2D[] CreateCursorTextures()
    {
        Texture2D[] textures = new Texture2D[moveCursorIndex + 1];
        for (int i = 0; i < textures.Length; i++)
        {
            textures[i] = new Texture2D(cursorSize, cursorSize);
            textures[i].name = i == 0 ? "default" : i == moveCursorIndex ? "move" : ((Border)i).ToString();
        }
        return textures;
    }
}
#endregion
