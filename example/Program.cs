using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The host: builds the scenes, runs the frame loop, feeds input read from standard input and prints
/// what the screen would show.
/// </summary>
public static class Program
{
    private const string Usage = "usage: wait S | mouse X Y | press K | hold K | release K (K: space escape e q r w left right middle)";

    public static void Main()
    {
        Scenes.Register();
        EngineHost.Start("Splash");
        Console.WriteLine("Scene loaded: " + EngineHost.SceneName);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0 && !Execute(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries))) Console.WriteLine(Usage);
        }
    }

    private static bool Execute(string[] words)
    {
        var inv = CultureInfo.InvariantCulture;
        if (words[0] == "wait" && words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, inv, out float seconds) && seconds >= 0)
        {
            for (int i = (int)Math.Round(seconds * 60); i > 0; i--)
            {
                string scene = EngineHost.SceneName;
                EngineHost.Step(1f / 60f);
                if (EngineHost.SceneName != scene) Console.WriteLine("Scene loaded: " + EngineHost.SceneName);
            }
            Console.WriteLine(Scenes.Status());
            return true;
        }
        if (words[0] == "mouse" && words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, inv, out float x)
            && float.TryParse(words[2], NumberStyles.Float, inv, out float y))
        {
            Mouse.current.position.Set(new Vector2(x, y));
            return true;
        }
        ButtonControl button = words.Length == 2 ? Button(words[1]) : null;
        if (button == null) return false;
        if (words[0] == "press") button.PressOnce();
        else if (words[0] == "hold") button.Press();
        else if (words[0] == "release") button.Release();
        else return false;
        return true;
    }

    /// <summary>The key or mouse button of that name, or null.</summary>
    public static ButtonControl Button(string name) =>
        (name == "left" || name == "right" || name == "middle" ? Mouse.current[name + "Button"] : Keyboard.current[name]) as ButtonControl;
}
