/*
 * The headless player (the host's part, not Unity's): starts TitleScene at 1280x720, runs 60
 * frames a second in real time on the engine stand-in, takes one command a line from standard
 * input (README lists them) and prints Debug.Log lines, the sounds played and, when asked, the
 * screen as text. The end of input quits as "quit" does.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Player
{
    const int FramesPerSecond = 60;
    static long frames, waitUntilFrame;

    static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        SceneManager.LoadScene("TitleScene");
        var clock = Stopwatch.StartNew();
        while (true)
        {
            // Each frame advances game time by exactly 1/60 s, however long it really took; Unity
            // measures deltaTime from real frame time instead.
            Engine.Step(1f / FramesPerSecond);
            frames++;
            PrintSounds();
            while (frames >= waitUntilFrame && commands.TryTake(out string line))
            {
                if (!Run(line)) return;
            }
            int ahead = (int)(frames * 1000 / FramesPerSecond - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
    }

    static void PrintSounds()
    {
        foreach (string sound in Engine.SoundsPlayed) Console.WriteLine("♪ " + sound);
        Engine.SoundsPlayed.Clear();
    }

    static List<string> Words(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in line)
        {
            if (c == '"') { quoted = !quoted; any = true; }
            else if (c == ' ' && !quoted)
            {
                if (any) words.Add(word.ToString());
                word.Clear();
                any = false;
            }
            else { word.Append(c); any = true; }
        }
        if (any) words.Add(word.ToString());
        return words;
    }

    static GameObject Target(string path)
    {
        GameObject go = Engine.FindPath(path);
        if (go == null) Console.WriteLine($"no object {path}");
        return go;
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Runs one command; false ends the player.</summary>
    static bool Run(string line)
    {
        List<string> w = Words(line.Trim());
        if (w.Count == 0) return true;
        Console.WriteLine("> " + line.Trim());
        GameObject go;
        try
        {
            switch (w[0])
            {
                case "show":
                    IEnumerable<GameObject> tops = w.Count > 1 ? new[] { Target(w[1]) }.Where(g => g != null) : Engine.Roots();
                    Console.WriteLine($"--- {SceneManager.GetActiveScene().name} ---");
                    foreach (GameObject top in tops) Show(top, 0);
                    break;
                case "click":
                    if ((go = Target(w[1])) == null) break;
                    if (!Pointer.Click(go, w.Count > 2 && w[2] == "right" ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left))
                        Console.WriteLine($"nothing takes a click at {w[1]}");
                    break;
                case "hover":
                    if ((go = Target(w[1])) != null && !Pointer.Hover(go)) Console.WriteLine($"{w[1]} cannot be reached");
                    break;
                case "leave":
                    Pointer.Leave();
                    break;
                case "drag":
                    if ((go = Target(w[1])) == null) break;
                    GameObject onto = w.Count > 4 ? Target(w[2]) : null;
                    if (!Pointer.Drag(go, onto, new Vector2(Number(w[w.Count - 2]), Number(w[w.Count - 1]))))
                        Console.WriteLine($"{w[1]} cannot be dragged");
                    break;
                case "key":
                    Input.PressKey(Enum.Parse<KeyCode>(w[1], true));
                    break;
                case "mouse":
                    Input.PressButton(int.Parse(w[1]));
                    break;
                case "type":
                    if ((go = Target(w[1])) == null) break;
                    go.GetComponent<InputField>().text = string.Join(" ", w.Skip(2));
                    break;
                case "toggle":
                    if ((go = Target(w[1])) != null && !Pointer.Click(go)) Console.WriteLine($"nothing takes a click at {w[1]}");
                    break;
                case "scroll":
                    if ((go = Target(w[1])) == null) break;
                    Pointer.Hover(go);
                    Input.Scroll(w.Count > 2 && w[2] == "down" ? -0.1f : 0.1f);
                    break;
                case "wait":
                    waitUntilFrame = frames + (long)(Number(w[1]) * FramesPerSecond);
                    break;
                case "quit":
                    Engine.Quit();
                    PrintSounds();
                    return false;
                default:
                    Console.WriteLine("commands: show [path], click path [right], hover path, leave, drag path [target] x y, key NAME, mouse N, type path text, toggle path, scroll path up|down, wait seconds, quit");
                    break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is ArgumentOutOfRangeException || e is NullReferenceException)
        {
            Console.WriteLine($"cannot run \"{line.Trim()}\": {e.Message}");
        }
        return true;
    }

    static string Quote(string text) => "\"" + text.Replace("\n", "⏎") + "\"";

    /// <summary>One active object a line, with what a person would see of it; a group at alpha 0 is hidden.</summary>
    static void Show(GameObject go, int depth)
    {
        if (!go.activeSelf) return;
        var line = new StringBuilder(new string(' ', depth * 2) + go.name);
        Text text = go.GetComponent<Text>();
        if (text != null && text.text != "") line.Append(' ').Append(Quote(text.text));
        TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
        if (tmp != null && tmp.text != "") line.Append(' ').Append(Quote(tmp.text));
        Image image = go.GetComponent<Image>();
        if (image != null && image.sprite != null) line.Append($" [image {image.sprite.name}]");
        if (image != null && image.fillAmount < 1) line.Append($" [fill {image.fillAmount:0.00}]");
        if (go.GetComponent<Button>() != null) line.Append(" [button]");
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null) line.Append(toggle.isOn ? " [on]" : " [off]");
        InputField input = go.GetComponent<InputField>();
        if (input != null) line.Append(" [input ").Append(Quote(input.text)).Append(']');
        Slider slider = go.GetComponent<Slider>();
        if (slider != null) line.Append($" [slider {slider.value:0.00}]");
        TMP_Dropdown dropdown = go.GetComponent<TMP_Dropdown>();
        if (dropdown != null) line.Append($" [dropdown {dropdown.value}]");
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        if (group != null) line.Append($" [alpha {group.alpha:0.00}{(group.blocksRaycasts ? "" : ", no clicks")}]");
        bool hidden = group != null && group.alpha <= 0.001f;
        Console.WriteLine(line + (hidden && go.transform.childCount > 0 ? " (hidden)" : ""));
        if (hidden) return;
        foreach (Transform child in go.transform) Show(child.gameObject, depth + 1);
    }
}
