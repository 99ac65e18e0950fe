using System;
using System.Linq;
using System.Reflection;
using SynchronizerData;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The four scenes, built from blank placeholders named after their field and index, with the
/// scripts wired to each other as the scene files would wire them.
/// </summary>
public static class Scenes
{
    public const string Title = "Title";

    public static void Register()
    {
        Add(Title, () =>
        {
            UI();
            Script<FallScript>("FallScript", "PenAnim 4, Beats 3, SE 1").gameObject.AddComponent<Animator>();
            Script<FBSDKScript>("FBSDKScript", "");
        });
        // The tutorial's step track is one beat long at tempo 100 (0.6 s), so that the tutorial and
        // the calibration read a tap's time on it as its lateness.
        Add("Tutorial Room", () => Room().StepTrack[0].samples = 26460);
        Add("Main Room", () => Room());
        Add("Toy Room", () =>
        {
            UIScript ui = UI();
            Script<FallScript>("FallScript", "").TitleUIScript = ui;
            Script<OnPenguinClick>("OnPenguinClick", "").m_UIScript = ui;
        });
    }

    private static void Add(string name, Action build) =>
        Engine.AddScene(name, () =>
        {
            Console.WriteLine("== scene " + name);
            build();
        });

    private static UIScript UI()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        UIScript ui = Script<UIScript>("UIScript", "UIObject 13, UICanvas 6, TextUI 4, PenObject 3, BuyButton 7, " +
            "AccAnim 3, Accesory 7, Medal 3, SpeakerSprite 2, UIAudio 3, SkyRender 5, SkySprite 4, Mountain 7, " +
            "UIImage 7, PenguinMats 6, AccesoryMats 1, UIBeats");
        // The menus start hidden; the ad offer (5) starts shown.
        foreach (CanvasGroup menu in ui.UICanvas.Take(5)) menu.alpha = 0;
        return ui;
    }

    // The rooms where the game is played: the tutorial and the main game.
    private static AnimScript Room()
    {
        UIScript ui = UI();
        AnimScript anim = Script<AnimScript>("AnimScript", "Beats 5, TextUI 7, CanvasUI 4, UIObject 5, PenAnim 3, " +
            "BackAnim 6, SkyRender 4, CircleSprite 10, RegTrackA 2, StepTrack 4, InitTrackB 27, Misc 1, Medal 3, BackParent");
        foreach (AudioSource track in anim.Beats.Take(4)) track.loop = true;
        BeatObserver observer = anim.gameObject.AddComponent<BeatObserver>();
        BeatCounter counter = Script<BeatCounter>("BeatCounter", "");
        counter.beatValue = BeatValue.SixteenthBeat;
        counter.observers = new[] { observer };
        BeatSynchronizer sync = Script<BeatSynchronizer>("BeatSynchronizer", "");
        sync.audioSource = anim.Beats[1];
        MainScript main = Script<MainScript>("MainScript", "UIObject 1");
        main.AnimScript2 = anim;
        main.CounterScript = new[] { counter };
        main.SyncScript = sync;
        anim.StartScript = main;
        anim.UIScriptB = ui;
        anim.DownCounter = counter;

        FallScript events = Script<FallScript>("FallScript", "PenAnim 4, Beats 3, SE 1, Misc");
        events.gameObject.AddComponent<Animator>();
        events.MainAnimScript = anim;
        events.Misc.alpha = 0;
        for (int trigger = 2; trigger <= 3; trigger++)
        {
            FallScript collider = Script<FallScript>("Collider" + trigger, "PenAnim 4, Beats 3, SE 1");
            collider.gameObject.AddComponent<Collider2D>();
            collider.TriggerInt = trigger;
        }
        return anim;
    }

    // Adds the script on an object of that name and fills the listed fields ("Name count" for an
    // array, "Name" for one) with placeholders called "<object> <field> <index>".
    private static T Script<T>(string name, string fields) where T : MonoBehaviour
    {
        T script = new GameObject(name).AddComponent<T>();
        foreach (string[] words in fields.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim().Split(' ')))
        {
            FieldInfo field = typeof(T).GetField(words[0]);
            string label = name + " " + words[0];
            if (words.Length == 1)
            {
                field.SetValue(script, Placeholder(field.FieldType, label));
                continue;
            }
            Type type = field.FieldType.GetElementType();
            Array parts = Array.CreateInstance(type, int.Parse(words[1]));
            for (int i = 0; i < parts.Length; i++) parts.SetValue(Placeholder(type, label + " " + i), i);
            field.SetValue(script, parts);
        }
        return script;
    }

    private static object Placeholder(Type type, string name)
    {
        if (type == typeof(Sprite)) return new Sprite { name = name };
        if (type == typeof(Material)) return new Material { name = name };
        // Silent, one bar of 32 slots of 0.15 s at 44.1 kHz.
        if (type == typeof(AudioClip)) return new AudioClip { name = name, samples = 211680, frequency = 44100 };
        GameObject part = new GameObject(name);
        if (type != typeof(GameObject)) return part.AddComponent(type);
        // A panel: a text, an image, a sprite and an animator, and six children with the first three.
        part.AddComponent<Animator>();
        for (int i = 0; i <= 6; i++)
        {
            GameObject piece = i == 0 ? part : new GameObject(name + "." + i);
            piece.transform.parent = i == 0 ? null : part.transform;
            piece.AddComponent<Text>();
            piece.AddComponent<Image>();
            piece.AddComponent<SpriteRenderer>();
        }
        return part;
    }
}
