using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The typed commands: click NAME, hold NAME SECONDS, type NAME TEXT, key KEY [SECONDS], wait SECONDS,
// scene NAME, show, quit. NAME is a GameObject's name (see README.md for each scene's names).
public static class Commands
{
    static readonly string[] keys = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "Enter", "Space", "Tab", "Escape" };

    public static void Execute(string line)
    {
        string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return;
        Console.WriteLine("> " + line.Trim());
        GameObject go = w.Length > 1 && w[0] is "click" or "hold" or "type" ? EngineHost.Find(w[1]) : null;
        float seconds = 0;
        bool hasSeconds = w.Length > 1 && float.TryParse(w[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
        switch (w[0])
        {
            case "click" when go != null: EngineHost.Click(go); break;
            case "hold" when go != null && w.Length == 3 && hasSeconds: EngineHost.Hold(go, seconds); break;
            case "type" when go != null && go.GetComponent<TMP_InputField>() != null:
                EngineHost.Type(go.GetComponent<TMP_InputField>(), w.Length > 2 ? w[2] : ""); break;
            case "click" or "hold" or "type" when w.Length > 1 && go == null: Console.WriteLine($"no active object named {w[1]}"); break;
            case "key" when (w.Length == 2 || hasSeconds) && Array.IndexOf(keys, w[1]) >= 0: EngineHost.PressKey(w[1], w.Length == 3 ? seconds : 0); break;
            case "key": Console.WriteLine("keys: " + string.Join(" ", keys)); break;
            case "wait" when w.Length == 2 && hasSeconds: EngineHost.RunFor(seconds); break;
            case "scene" when w.Length == 2: EngineHost.LoadSceneNow(w[1]); break;
            case "show": Show(); break;
            case "quit": EngineHost.Stop(); break;
            default: Console.WriteLine("usage: click NAME | hold NAME SECONDS | type NAME TEXT | key KEY [SECONDS] | wait SECONDS | scene NAME | show | quit"); break;
        }
    }

    // Every active object, as a tree, with what it shows: texts, buttons (interactable or not),
    // images (sprite; hidden when disabled; "no raycast" when it takes no clicks) and the angle
    // of the reel's and the wheel's rotating transforms.
    static void Show()
    {
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if (t.parent == null) Show(t, 0);
    }

    static void Show(Transform t, int depth)
    {
        GameObject go = t.gameObject;
        if (!go.activeSelf) return;
        string s = "";
        if (go.GetComponent<TMP_Text>() is TMP_Text tmp) s += $" text \"{tmp.text?.Replace("\n", " | ")}\"";
        if (go.GetComponent<Text>() is Text txt) s += $" text \"{txt.text?.Replace("\n", " | ")}\"";
        if (go.GetComponent<TMP_InputField>() is TMP_InputField field) s += $" field \"{field.text}\"";
        if (go.GetComponent<Button>() is Button b) s += b.interactable ? " button" : " button (not interactable)";
        if (go.GetComponent<Image>() is Image img)
            s += $" image {(img.sprite != null ? img.sprite.name : "none")}{(img.enabled ? "" : " (hidden)")}{(img.raycastTarget ? "" : " (no raycast)")}";
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == go) s += " (selected)";
        if (Scenes.Rotating.Contains(go.name)) s += $" angle {t.localRotation.eulerAngles.z:F1}";
        Console.WriteLine(new string(' ', 2 * depth) + go.name + (s != "" ? ":" + s : ""));
        foreach (Transform child in t) Show(child, depth + 1);
    }
}
