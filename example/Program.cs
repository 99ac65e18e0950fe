using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: loads the title scene, then runs the commands read from standard
/// input, one a line, until the input ends. The first argument is the folder for the save file.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Application.persistentDataPath = args.Length > 0 ? args[0] : ".";
        System.IO.Directory.CreateDirectory(Application.persistentDataPath);
        Scenes.Register();
        Engine.LoadScene(Scenes.Title);
        Engine.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    public static void Run(string line)
    {
        // Splits into at most four pieces, so the last one keeps its spaces: "send Pen Say hi
        // there" gives send, Pen, Say and "hi there".
        string[] words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            // A blank line has no words, so FirstOrDefault gives null and nothing runs.
            case null:
                break;
            case "wait":
                // A missing or non-numeric count throws here, and Main prints the error.
                Engine.Run(double.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "tap":
                Engine.Touch();
                break;
            case "send" when words.Length >= 3:
                Send(words[1], words[2], words.Length > 3 ? words[3] : null);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("commands: wait SECONDS | tap | send OBJECT METHOD [ARG] | show");
                break;
        }
    }

    // As a button, an animation event, a contact, a mouse click or the OS would call it.
    private static void Send(string objectName, string method, string argument)
    {
        if (method == "BuyAction")
        {
            Console.WriteLine("BuyAction is the store's call after a paid purchase; not sent.");
            return;
        }
        GameObject target = Engine.Find(objectName);
        if (target == null)
        {
            Console.WriteLine("no object " + objectName + " in " + Engine.SceneName);
            return;
        }
        object value = argument;
        // "5" is sent as the int 5 and "true" as a bool; anything else stays a string, and no
        // argument sends null.
        if (int.TryParse(argument, out int number)) value = number;
        else if (bool.TryParse(argument, out bool flag)) value = flag;
        target.SendMessage(method, value);
    }

    private static void Show()
    {
        Console.WriteLine("scene " + Engine.SceneName);
        // Only objects active in the hierarchy are listed: text only when non-empty, a canvas
        // group only with alpha above zero, and audio only while it plays a clip.
        foreach (GameObject shown in Engine.Objects.Where(o => o.activeInHierarchy))
        {
            if (shown.GetComponent<Text>() is Text text && !string.IsNullOrEmpty(text.text))
                Console.WriteLine("  text " + shown.name + ": " + text.text);
            if (shown.GetComponent<CanvasGroup>() is CanvasGroup canvas && canvas.alpha > 0)
                Console.WriteLine("  shown " + shown.name);
            if (shown.GetComponent<Image>()?.sprite is Sprite sprite)
                Console.WriteLine("  image " + shown.name + ": " + sprite.name);
            if (shown.GetComponent<AudioSource>() is AudioSource audio && audio.isPlaying && audio.clip != null)
                Console.WriteLine(FormattableString.Invariant($"  audio {shown.name}: {audio.clip.name} at {audio.time:0.000} s, pitch {audio.pitch:0.00}"));
        }
    }
}
