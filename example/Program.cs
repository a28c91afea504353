/*
 * Drives the simulated player from standard input. It registers both scene builders, requests
 * "Intro" and steps one frame so the request is carried out. It then reads one command per line
 * until end of input, stepping exactly one more frame after each, so a command's effects are
 * processed before the next line is read. Blank lines are skipped without a frame.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part. Builds the scenes, loads "Intro" and runs a frame after each typed
/// command (show, wait S, click/enter/exit/down/drag/up PATH, mouse X Y, load NAME).
/// </summary>
public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Scenes.Register();
        SceneManager.LoadScene("Intro");
        // Without this frame the load request stays pending, and a first "show" would list no
        // objects.
        Host.Step();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            Command(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Host.Step();
        }
    }

    private static void Command(string[] words)
    {
        // Everything after the command word, rejoined with single spaces; for a one-word command
        // it is empty.
        string argument = string.Join(" ", words, 1, words.Length - 1);
        switch (words[0])
        {
            case "show":
                Console.Write(Host.Dump());
                return;
            // A wait whose guard fails, such as "wait" with no number, falls through to the
            // unknown-command message. "wait 1" runs 50 frames, then Main adds one more.
            case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                Host.Run(seconds);
                return;
            case "mouse" when words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y):
                Input.mousePosition = new Vector3(x, y, 0);
                return;
            case "load" when words.Length > 1:
                SceneManager.LoadScene(argument);
                return;
            case "click":
            case "enter":
            case "exit":
            case "down":
            case "drag":
            case "up":
                GameObject target = Host.Find(argument);
                if (target != null) Host.Pointer(target, words[0]);
                else Console.WriteLine($"no object at '{argument}'");
                return;
        }
        Console.WriteLine($"unknown command: {string.Join(" ", words)}");
    }
}
