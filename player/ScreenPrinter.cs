// The start: `scene` prints what the screen would show, one active object a line.
using System.Globalization;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using Vuplex.WebView;

public static class ScreenPrinter
{
    public static void Print(TextWriter screen)
    {
        // The cursor line shows the texture name that CursorController gave, such as "move" or
        // "TopLeft", or "default" when Cursor.current is null.
        screen.WriteLine("cursor: " + (Cursor.current == null ? "default" : Cursor.current.name));
        foreach (GameObject go in EngineLoop.SceneObjects())
        {
            // Only active roots start a tree. Below them, a child is printed when it is itself
            // active, which under an active parent makes it active in the hierarchy.
            if (go.transform.parent == null && go.activeInHierarchy)
            {
                Print(screen, go, 0);
            }
        }
        screen.Flush();
    }

    private static void Print(TextWriter screen, GameObject go, int depth)
    {
        StringBuilder line = new StringBuilder();
        // Each level indents two more spaces, so a grandchild's line starts with four.
        line.Append(' ', depth * 2).Append(go.name).Append(" at ").Append(go.transform.position).Append(" scale ").Append(go.transform.localScale);
        foreach (Component component in go.GetComponents<Component>())
        {
            // Each component adds at most one part, from the first case it matches. A Rigidbody is
            // shown only while it spins, and a web view only once it exists.
            switch (component)
            {
                // Newlines in the text are written as a backslash and n, so each object stays on
                // one line.
                case TMP_Text text: line.Append(" text \"").Append(text.text.Replace("\n", "\\n")).Append('"'); break;
                case TMP_Dropdown dropdown: line.Append(" dropdown ").Append(dropdown.value); break;
                case WebViewPrefab prefab when prefab.WebView != null: line.Append(" web ").Append(prefab.WebView.Url).Append(' ').Append(prefab.WebView.Size.x).Append('x').Append(prefab.WebView.Size.y); break;
                case Renderer renderer: AppendRenderer(line, renderer); break;
                case Rigidbody body when body.angularVelocity.sqrMagnitude > 0f: line.Append(" spin ").Append(body.angularVelocity); break;
            }
        }
        screen.WriteLine(line.ToString());
        foreach (Transform child in go.transform)
        {
            if (child.gameObject.activeSelf)
            {
                Print(screen, child.gameObject, depth + 1);
            }
        }
    }

    private static void AppendRenderer(StringBuilder line, Renderer renderer)
    {
        // A disabled renderer still prints its colour, marked hidden.
        line.Append(renderer.enabled ? " colour " : " hidden ").Append(renderer.material.color);
        if (renderer.material.mainTexture != null)
        {
            line.Append(" texture ").Append(renderer.material.mainTexture.width).Append('x').Append(renderer.material.mainTexture.height);
        }
        foreach (var value in renderer.material.floats)
        {
            // Float properties print with up to three decimals in the invariant culture: 0.5 gives
            // "0.5" and 1.23456 gives "1.235".
            line.Append(' ').Append(Shader.NameOf(value.Key)).Append('=').Append(value.Value.ToString("0.###", CultureInfo.InvariantCulture));
        }
    }
}
