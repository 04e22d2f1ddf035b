// The start: the typed commands that stand for the mouse, keyboard, trackpad and UI clicks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

public static class Commands
{
    /// <summary>
    /// Keys pressed by `key`. Execute releases them before it runs the next command, so such a
    /// press lasts at least the frame that Program runs after the command.
    /// </summary>
    private static readonly List<ButtonControl> releaseNextFrame = new List<ButtonControl>();

    /// <summary>
    /// Runs one command; false once the player should quit. `wait` runs the frames itself.
    /// </summary>
    public static bool Execute(string line, TextWriter screen)
    {
        foreach (ButtonControl key in releaseNextFrame)
        {
            key.Set(false);
        }
        releaseNextFrame.Clear();

        // Repeated spaces are dropped, so "mouse  10   20" still gives three words. A blank line
        // does nothing and keeps the player running.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        try
        {
            switch (words[0])
            {
                // Numbers are parsed in the invariant culture, so "12.5" reads the same on any
                // machine locale; "mouse 100 200" puts the pointer at (100, 200).
                case "mouse": Mouse.current.position.value = new Vector2(Number(words[1]), Number(words[2])); break;
                case "down": MouseButton(words[1]).Set(true); break;
                case "up": MouseButton(words[1]).Set(false); break;
                case "scroll": Mouse.current.scroll.value = new Vector2(0f, Number(words[1])); break;
                // `key` sets the key down and queues it for release on the next command, unlike
                // `hold`, which stays down until `release`.
                case "key": Key(words[1]).Set(true); releaseNextFrame.Add(Key(words[1])); break;
                case "hold": Key(words[1]).Set(true); break;
                case "release": Key(words[1]).Set(false); break;
                case "pan": TrackpadPlugin.Pan(Number(words[1]), Number(words[2])); break;
                case "zoom": TrackpadPlugin.Zoom(Number(words[1])); break;
                // `press` and `select` look the object up by its scene name, such as SubmitButton
                // or DropdownWithPlaceholder from SceneBuilder.
                case "press": Find<Button>(words[1]).onClick.Invoke(); break;
                case "select": Find<TMP_Dropdown>(words[1]).value = int.Parse(words[2], CultureInfo.InvariantCulture); break;
                case "wait": EngineLoop.Run(Number(words[1])); break;
                case "scene": ScreenPrinter.Print(screen); break;
                case "quit": return false;
                default: Debug.LogError("Unknown command: " + line); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is NullReferenceException)
        {
            // A missing word, a bad number, an unknown key or button name, or an absent object is
            // logged and the player goes on. Other exception types are not caught here.
            Debug.LogError("Cannot run '" + line + "': " + e.Message);
        }
        return true;
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private static ButtonControl MouseButton(string name)
    {
        // Only the exact words "left" and "right" are accepted. Anything else throws, and Execute
        // reports it.
        return name == "right" ? Mouse.current.rightButton : name == "left" ? Mouse.current.leftButton : throw new ArgumentException("left or right");
    }

    private static ButtonControl Key(string name)
    {
        // The key name is matched ignoring case, so "space" and "Space" give the same key. An
        // unknown name throws ArgumentException.
        return Keyboard.current[Enum.Parse<KeyCode>(name, true)];
    }

    private static T Find<T>(string name) where T : class
    {
        GameObject go = GameObject.Find(name);
        // Throws ArgumentException both when no active object has the name and when the object has
        // no T component.
        return go == null ? throw new ArgumentException("no active object " + name) : go.GetComponent<T>() ?? throw new ArgumentException(name + " has no " + typeof(T).Name);
    }
}
