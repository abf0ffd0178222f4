using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: boots the persistent and main-menu scene on the engine stand-in and drives the stand-in devices from
/// plain lines on standard input (join N, press N Action, hold N Action seconds, move N x y, disconnect N,
/// reconnect N, focus on|off, type N text, wait seconds, screen, quit).
/// </summary>
public static class Program
{
    static readonly Dictionary<int, InputDevice> Devices = new Dictionary<int, InputDevice>();
    /// <summary>Game time each input line runs, longer than a menu's fade.</summary>
    const float Settle = 0.3f;

    public static int Main(string[] args)
    {
        Application.SetPersistentDataPath(args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "game-data"));
        Boot();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Run(w); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("? " + e.Message); }
        }
        return 0;
    }

    /// <summary>Loads the first scene and runs frames until the main menu has faded in.</summary>
    public static void Boot()
    {
        Devices.Clear();
        SceneManager.SceneBuilder = Scenes.Build;
        Data.Create();
        SceneManager.LoadSceneNow("MainMenu");
        Engine.RunSeconds(1f);
    }

    public static InputDevice Device(int number)
    {
        if (!Devices.TryGetValue(number, out InputDevice d))
            Devices[number] = d = InputSystem.AddDevice<Gamepad>("Gamepad" + number);
        return d;
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Run(string[] w)
    {
        switch (w[0])
        {
            case "join": StandInInput.Tap(Device(int.Parse(w[1])), "Submit"); Engine.RunSeconds(Settle); break;
            case "press": StandInInput.Tap(Device(int.Parse(w[1])), w[2]); Engine.RunSeconds(Settle); break;
            case "hold": StandInInput.Hold(Device(int.Parse(w[1])), w[2], F(w[3])); Engine.RunSeconds(F(w[3]) + Settle); break;
            case "move": StandInInput.SetStick(Device(int.Parse(w[1])), "Navigate", new Vector2(F(w[2]), F(w[3]))); Engine.RunSeconds(Settle / 2); break;
            case "disconnect": StandInInput.Disconnect(Device(int.Parse(w[1]))); Engine.RunSeconds(Settle); break;
            case "reconnect": StandInInput.Reconnect(Device(int.Parse(w[1]))); Engine.RunSeconds(Settle); break;
            case "focus": Application.SetFocus(w[1] == "on"); Engine.RunSeconds(Settle); break;
            case "type": // the overlay's text input is Steam's own: whichever pad N types, it takes the text
                _ = int.Parse(w[1]);
                if (!Steamworks.SteamUtils.TypeGamepadText(string.Join(" ", w.Skip(2)))) Console.WriteLine("? no text input is open");
                Engine.RunSeconds(Settle);
                break;
            case "wait": Engine.RunSeconds(F(w[1])); break;
            case "screen": Console.WriteLine(Screen()); break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("? join N | press N Action | hold N Action s | move N x y | disconnect N | reconnect N | focus on|off | type N text | wait s | screen | quit"); break;
        }
    }

    static string Value(GameObject go) =>
        go.TryGetComponent(out UnityEngine.UI.Slider s) ? " = " + s.value.ToString("0.##", CultureInfo.InvariantCulture)
        : go.TryGetComponent(out UnityEngine.UI.Toggle t) ? " = " + (t.isOn ? "on" : "off") : "";

    /// <summary>The visible texts, and the selected element of each event system.</summary>
    public static string Screen()
    {
        var lines = new List<string> { "[scene " + SceneManager.GetActiveScene().name + "]" };
        foreach (TMP_Text t in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            if (t.enabled && !string.IsNullOrWhiteSpace(t.text)) lines.Add("  " + t.name + ": " + t.text.Replace("\n", " / "));
        foreach (EventSystem es in UnityEngine.Object.FindObjectsOfType<EventSystem>())
            if (es.currentSelectedGameObject != null) lines.Add("  selected (" + es.name + "): " + es.currentSelectedGameObject.name + Value(es.currentSelectedGameObject));
        return string.Join("\n", lines);
    }
}
