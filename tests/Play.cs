using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the scenes as the example builds them: sets the statics a run starts from, loads a scene,
/// runs frames, taps and sends messages, and reads what the game shows.
/// </summary>
static class Play
{
    public static string SaveFile => Path.Combine(Application.persistentDataPath, "save.binary");

    /// <summary>A new process: the statics as the program starts them, and an empty save folder.</summary>
    public static void Fresh()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        Scenes.Register();
        MainScript.ToyIndex = new int[7];
        MainScript.MyOffset = new float[2];
        MainScript.Room = MainScript.Tutorial = MainScript.PenguinType = MainScript.SpeakerType = 0;
        MainScript.HighScore = MainScript.TotalSteps = MainScript.PenguinBought = MainScript.Score = 0;
        MainScript.Language = null;
        MainScript.AdTime = default;
        UIScript.FirstArrange = UIScript.AdLock = false;
        Advertisement.Result = ShowResult.Finished;
        AnimScript.FirstRoundCount = AnimScript.FallIntScript = AnimScript.CameraSwitch = 0;
        SaveScript.GameData = new SaveScript();
        Time.timeScale = 1;
    }

    /// <summary>A later run that opens a room straight away, in English, with the first penguin.</summary>
    public static void Open(string scene, int room, int tutorial = 0)
    {
        Fresh();
        MainScript.ToyIndex[0] = 1;
        MainScript.Language = "English";
        UIScript.LangP = new Lang(Path.Combine(Application.dataPath, "lang.xml"), "English", false);
        AnimScript.FirstRoundCount = 1;
        MainScript.Room = room;
        MainScript.Tutorial = tutorial;
        Engine.LoadScene(scene);
        Engine.Frame();
    }

    public static T Get<T>(string name) => Engine.Find(name).GetComponent<T>();
    public static UIScript UI => Get<UIScript>("UIScript");
    public static AnimScript Anim => Get<AnimScript>("AnimScript");
    public static string Text(string name) => Get<Text>(name).text;
    public static void Send(string name, string method, object value = null) => Engine.Find(name).SendMessage(method, value);

    public static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    /// <summary>Runs frames until the condition holds, failing after that many seconds.</summary>
    public static void Until(Func<bool> done, double seconds = 30)
    {
        for (int n = (int)(seconds * 60); !done(); n--)
        {
            Assert.True(n > 0, "timed out");
            Engine.Frame();
        }
    }

    /// <summary>Taps the walk's next step when the step track is `late` seconds past its slot.</summary>
    public static void Step(float late = 0)
    {
        AnimScript anim = Anim;
        Until(() =>
        {
            if (MainScript.Rhythm < 4 || AnimScript.Halt != 0) return false;
            int length = Field<int>(anim, "CurrentLength");
            float slot = MainScript.PartialScore == 0 ? Field<float>(anim, "FirstFloat")
                : Field<int[][]>(anim, "CustomPattern")[length][Field<int>(anim, "BeatCount") % length] * 0.15f;
            return DueNextFrame(anim.Beats[1], slot + late, 4.8f);
        });
        Engine.Touch();
        Engine.Frame();
    }

    /// <summary>Taps the tutorial or the calibration on the beats of its pattern (0.3 s + 0.6 s x k into
    /// the bar of the step track) as a player with a speaker delay would: each tap the next of
    /// `lates` seconds late, in turn.</summary>
    public static void Taps(int count, params float[] lates)
    {
        AudioSource track = Anim.Beats[1];
        for (int tap = 0; tap < count; tap++)
        {
            float late = lates[tap % lates.Length];
            Until(() => AnimScript.Halt == 0 && DueNextFrame(track, 0.3f + late, 0.6f));
            Engine.Touch();
            Engine.Frame();
        }
    }

    /// <summary>Whether the track reaches `at` seconds, or `at` plus a whole number of periods, in the
    /// next frame.</summary>
    private static bool DueNextFrame(AudioSource track, float at, float period) =>
        ((at - track.time) % period + period) % period < Engine.FrameLength * track.pitch;

    /// <summary>What the game logs while the action runs.</summary>
    public static string Log(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
