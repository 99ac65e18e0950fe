/*
 * Checks three building blocks on their own. Lang picks a string by name from the block of the
 * chosen language. The shipped lang.xml lists the same string names for both languages. A
 * BeatCounter, BeatObserver and BeatSynchronizer on one object fire one on-beat per sixteenth-note
 * slot of the audio clock. The clock test builds its own scene, runs one second, and only then
 * sets the tempo statics and resyncs both parts, checking the pitch before it times any beats.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SynchronizerData;
using UnityEngine;
using Xunit;

// Statics and the engine's scene outlive a test, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PartsTests
{
    [Fact]
    public void LangAnswersANameInEachLanguage()
    {
        // Each run writes its own temporary file, so this test does not depend on the shipped
        // lang.xml.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "<l><English><string name=\"High Score\">Best</string></English>" +
            "<Spanish><string name=\"High Score\">Récord</string></Spanish></l>");
        // The same name gives different text depending only on the language argument.
        Assert.Equal("Best", new Lang(path, "English", false).getString("High Score"));
        Assert.Equal("Récord", new Lang(path, "Spanish", false).getString("High Score"));
    }

    [Fact]
    public void TheStringsFileNamesTheSameStringsInBothLanguages()
    {
        XElement languages = XDocument.Load(Path.Combine(Application.dataPath, "lang.xml")).Root;
        // Names are sorted so the comparison ignores the order each language block lists them in.
        // A name missing or duplicated in one language still makes the arrays differ.
        string[] Names(string language) => languages.Element(language).Elements("string").Select(s => (string)s.Attribute("name")).OrderBy(n => n).ToArray();
        // The fixed count pins the size of the English set, so a string dropped from both
        // languages at once still fails.
        Assert.Equal(47, Names("English").Length);
        Assert.Equal(Names("English"), Names("Spanish"));
    }

    [Theory]
    [InlineData(100f)]
    [InlineData(110f)]
    public void TheBeatClockGivesOneBeatPerSlotOnTheAudioClock(float tempo)
    {
        BeatObserver observer = null;
        BeatCounter counter = null;
        BeatSynchronizer sync = null;
        Engine.AddScene("Clock", () =>
        {
            GameObject clock = new GameObject("Clock");
            observer = clock.AddComponent<BeatObserver>();
            counter = clock.AddComponent<BeatCounter>();
            counter.beatValue = BeatValue.SixteenthBeat;
            counter.observers = new[] { observer };
            sync = clock.AddComponent<BeatSynchronizer>();
            sync.audioSource = clock.AddComponent<AudioSource>();
        });
        Engine.LoadScene("Clock");
        Engine.Run(1);
        MainScript.Tempo = tempo;
        MainScript.TrackTempo = 100;
        counter.ReSync();
        sync.Resync();
        Assert.Equal(tempo / 100, sync.audioSource.pitch, 5);

        // A slot is a sixteenth beat, 60 / tempo / 4 = 15 / tempo seconds: 0.15 s at 100 and about
        // 0.136 s at 110.
        double start = AudioSettings.dspTime, slot = 15 / tempo;
        List<double> beats = new List<double>();
        while (AudioSettings.dspTime < start + 4.8)
        {
            Engine.Frame();
            // Only frames whose mask is exactly OnBeat are recorded.
            if (observer.beatMask == BeatType.OnBeat) beats.Add(AudioSettings.dspTime - start);
        }
        // At 100, 4.8 s holds 32 slots (4.8 / 0.15); at 110 it holds about 35. One fewer is
        // allowed in case the last beat falls after the loop ends.
        Assert.InRange(beats.Count, (int)System.Math.Round(4.8 / slot) - 1, (int)System.Math.Round(4.8 / slot));
        // Beat i+1 must come no earlier than its slot and at most one frame after it, since a beat
        // is only seen on the frame that follows its time.
        for (int i = 0; i < beats.Count; i++) Assert.InRange(beats[i] - (i + 1) * slot, 0, Engine.FrameLength);
    }
}
