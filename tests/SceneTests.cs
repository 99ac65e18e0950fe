/*
 * Plays the game through its scenes with the Play helpers. It covers first and later starts, the
 * tutorial and calibration that measure a tap offset, the album, a full round with countdown and
 * scoring, drift resync, game over and results, menus, purchases, ads, sharing, the fall events,
 * resuming, penguin clicks and the save file. Each test begins with Fresh or Open so the shared
 * statics start clean, then drives frames, taps and messages and reads texts, canvas alphas and
 * statics. Some tests save, call Fresh, and point the data path back at the old folder to act as a
 * new process reading an earlier save.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>One test for each thing the game does, through the scenes as the example builds them.</summary>
public class SceneTests
{
    /// <summary>
    /// Each row pairs the machine culture with the question it must show and an answer button: 31
    /// gives SpeakerType 0 and 32 gives 1. Either way the Tutorial Room opens.
    /// </summary>
    [Theory]
    [InlineData("en", 31, "Are you wearing headphones?", 0)]
    [InlineData("es", 32, "¿Usas auriculares?", 1)]
    public void AFirstStartAsksAboutHeadphonesAndOpensTheTutorial(string culture, int button, string question, int speaker)
    {
        Fresh();
        CultureInfo machine = CultureInfo.CurrentUICulture;
        // The culture is set only around the load and the first frame. It is restored in finally
        // even if loading throws, so later tests see the machine's culture.
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        try
        {
            Engine.LoadScene(Scenes.Title);
            Engine.Frame();
        }
        finally
        {
            CultureInfo.CurrentUICulture = machine;
        }
        Assert.Equal(question, Text("UIScript TextUI 0"));
        Send("UIScript", "ButtonAction", button);
        Engine.Frame();
        Assert.Equal(speaker, MainScript.SpeakerType);
        Assert.Equal("Tutorial Room", Engine.SceneName);
    }

    [Theory]
    [InlineData(0, "Toy Room")]
    [InlineData(1, "Tutorial Room")]
    public void ALaterStartReadsTheSaveAndTheTitleOpensTheNextRoom(int tutorial, string room)
    {
        Open("Toy Room", 2);
        MainScript.HighScore = 120;
        MainScript.Language = "Spanish";
        MainScript.MyOffset = new[] { 0.1f, 0.2f };
        UI.SaveSettingData();
        // Fresh makes a new empty folder, so the folder holding this save is remembered and set
        // back before the title loads.
        string folder = Application.persistentDataPath;
        Fresh();
        Application.persistentDataPath = folder;
        MainScript.Tutorial = tutorial;
        Engine.LoadScene(Scenes.Title);
        Engine.Frame();
        Assert.Equal(120, MainScript.HighScore);
        Assert.Equal(new[] { 0.1f, 0.2f }, MainScript.MyOffset);
        // The title's first canvas is fully visible after one frame.
        Assert.Equal(1, Get<CanvasGroup>("UIScript UICanvas 0").alpha);
        Send("FallScript", "Title");
        Engine.Frame();
        Assert.Equal(room, Engine.SceneName);
        // With the tutorial pending, the title goes to the Tutorial Room, and the Spanish prompt
        // check does not apply.
        if (tutorial == 1) return;
        Engine.Frame();
        Send("FallScript", "Title2");
        // The saved language was Spanish, so the Toy Room prompt reads in Spanish.
        Assert.Equal("Elige un pingüino", Text("UIScript TextUI 1"));
    }

    [Fact]
    public void TheTutorialMeasuresTheOffsetSavesAndOpensTheToyRoom()
    {
        Fresh();
        Engine.LoadScene(Scenes.Title);
        Engine.Frame();
        Send("UIScript", "ButtonAction", 31);
        Engine.Frame();
        // 0.35 s late lands just after the one-beat step track wraps, and still counts as 0.35.
        Taps(54, 0.35f);
        Until(() => Text("AnimScript TextUI 3") == "Your timing is saved. Have fun!");
        // The measured offset is at least the tap delay and at most one frame more, because each
        // tap lands on the first frame past its due time.
        Assert.InRange(MainScript.MyOffset[0], 0.35f, 0.35f + Engine.FrameLength);
        // The tutorial gives both speaker slots the same offset.
        Assert.Equal(MainScript.MyOffset[0], MainScript.MyOffset[1]);
        Assert.True(File.Exists(SaveFile));
        Until(() => Engine.SceneName == "Toy Room");
    }

    [Theory]
    [InlineData(0f, false)]
    [InlineData(0.15f, true)]
    public void CalibrationSetsTheOffsetOfTheSpeakerTypeUnlessTheTapsSpreadWide(float spread, bool keepsOld)
    {
        // Calibration writes only the slot of the current SpeakerType, here 1; slot 0 keeps its
        // Fresh value of zero.
        Open("Toy Room", 2);
        MainScript.SpeakerType = 1;
        MainScript.MyOffset[1] = 0.5f;
        Send("UIScript", "ButtonAction", 3);
        Engine.Frame();
        // Taps alternate 0.08 - spread and 0.08 + spread seconds late, so their mean is 0.08 in
        // both rows. With spread 0.15 the taps are -0.07 and 0.23, which is 0.3 s apart, and the
        // old 0.5 is kept.
        Taps(18, 0.08f - spread, 0.08f + spread);
        Until(() => Engine.SceneName == "Toy Room");
        if (keepsOld) Assert.Equal(0.5f, MainScript.MyOffset[1]);
        else Assert.InRange(MainScript.MyOffset[1], 0.08f, 0.08f + Engine.FrameLength);
        Assert.Equal(0, MainScript.MyOffset[0]);
        // The saved data holds the same offset, whether it changed or was kept.
        Assert.Equal(MainScript.MyOffset[1], SaveScript.GameData.OffsetDataB);
    }

    [Fact]
    public void TheAlbumWrapsAndOnlyAnOwnedPenguinStartsAGame()
    {
        Open("Toy Room", 2);
        // Going left from penguin 0 wraps to 6, the last of seven, which is not owned and shows
        // its unlock text.
        Send("UIScript", "AlbumArrange", -1);
        Assert.Equal(6, UIScript.ToyCount);
        Assert.Equal("Score 160 steps in one game to earn this penguin.", Text("UIScript TextUI 1"));
        // Button 10 starts a game, but with an unowned penguin the scene is unchanged after a
        // second of frames.
        Send("UIScript", "ButtonAction", 10);
        Engine.Run(1);
        Assert.Equal("Toy Room", Engine.SceneName);
        // Two steps right wrap 6 to 0 and then 1, a penguin for sale, which leaves PenguinType at
        // 99.
        Send("UIScript", "AlbumArrange", 1);
        Send("UIScript", "AlbumArrange", 1);
        Assert.Equal("Buy this penguin to march with it.", Text("UIScript TextUI 1"));
        Assert.Equal(99, MainScript.PenguinType);
        // Back at penguin 0, which is owned, it becomes the chosen type, and button 10 opens the
        // Main Room within a second.
        Send("UIScript", "AlbumArrange", -1);
        Assert.Equal("Choose a penguin", Text("UIScript TextUI 1"));
        Assert.Equal(0, MainScript.PenguinType);
        Send("UIScript", "ButtonAction", 10);
        Until(() => Engine.SceneName == "Main Room", 1);
    }

    [Fact]
    public void ARoundScoresEachStepInTimeAndTheNextIsFasterWithoutResync()
    {
        Open("Main Room", 3);
        Assert.Equal("Ready?", Text("MainScript UIObject 0"));
        SpriteRenderer circle = Get<SpriteRenderer>("AnimScript SkyRender 3");
        string countdown = "";
        Until(() =>
        {
            // The last character of the sprite name is the countdown digit. A digit is appended
            // only when it differs from the last one seen, so each number is recorded once however
            // many frames it stays.
            char shown = circle.sprite?.name[^1] ?? ' ';
            if (shown != ' ' && !countdown.EndsWith(shown)) countdown += shown;
            return MainScript.Rhythm == 4;
        });
        Assert.Equal("54321", countdown);
        // Sixteen steps make round one, and each timed tap adds exactly one to the score.
        for (int step = 1; step <= 16; step++)
        {
            Step();
            Assert.Equal(step, MainScript.Score);
        }
        // The Syncing text is checked on every frame until round 2 is ready, to prove the round
        // change does not resync.
        bool syncing = false;
        Until(() =>
        {
            syncing |= Text("AnimScript TextUI 2") == "Syncing...";
            return MainScript.Round == 2 && MainScript.Rhythm == 4;
        });
        Assert.False(syncing);
        // Round 2 runs at 102, the first climb of two.
        Assert.Equal(102, MainScript.Tempo);
        for (int step = 17; step <= 32; step++) Step();
        Assert.Equal(32, MainScript.Score);
    }

    [Theory]
    [InlineData(0.2f, true)]
    [InlineData(0.08f, false)]
    public void AStepTrackAdriftRestartsTheRoundWithSyncing(float drift, bool resyncs)
    {
        Open("Main Room", 3);
        // The shift is applied mid-round, once the step track has played past 0.5 s.
        Until(() => MainScript.Rhythm == 1 && Anim.Beats[1].time > 0.5f);
        // A 0.2 s jump must trigger a resync within half a second, while 0.08 s is tolerated.
        Anim.Beats[1].time += drift;
        Engine.Run(0.5);
        Assert.Equal(resyncs, Text("AnimScript TextUI 2") == "Syncing...");
        Assert.Equal(resyncs, MainScript.Rhythm == 0);
        // Either way the round runs again, with the syncing text cleared.
        Until(() => MainScript.Rhythm == 1 && AnimScript.Halt == 0);
        Assert.Equal("", Text("AnimScript TextUI 2"));
    }

    /// <summary>
    /// A tap 0.13 s early falls with sequence 3. A tap 0.1 s late, or no second tap at all, falls
    /// with 1. TotalSteps grows by the one scored step, except that the row starting at 99999999
    /// ends at the same value.
    /// </summary>
    [Theory]
    [InlineData(-0.13f, 3, 99999999, 99999999)]
    [InlineData(0.1f, 1, 5, 6)]
    [InlineData(null, 1, 5, 6)]
    public void ATapTooEarlyOrLateOrAMissedStepEndsTheGame(float? late, int fall, int totalBefore, int totalAfter)
    {
        Open("Main Room", 3);
        MainScript.TotalSteps = totalBefore;
        Step();
        // A null late skips the second tap, so the game ends on a missed step.
        if (late.HasValue) Step(late.Value);
        Until(() => AnimScript.Halt == 1);
        Assert.Equal(fall, AnimScript.FallIntScript);
        Assert.Equal(1, MainScript.Score);
        Assert.Equal("Game Over", Text("AnimScript UIObject 1"));
        // The one step scored becomes the high score, up from zero.
        Assert.Equal(1, MainScript.HighScore);
        Assert.Equal(totalAfter, MainScript.TotalSteps);
        // GameOver2 fills the results texts and writes the score into the save data.
        Send("FallScript", "GameOver2");
        Assert.Equal("1", Text("AnimScript TextUI 4"));
        Assert.Equal("1", Text("AnimScript TextUI 5"));
        Assert.Equal(1, SaveScript.GameData.ScoreData);
    }

    [Fact]
    public void OkayOnTheResultsGivesTheGoldPenguinOnceAt160()
    {
        Open("Main Room", 3);
        // With AdLock set, Okay does nothing. Once unlocked, it grants the seventh penguin, saves
        // and congratulates. A third press leaves for the Toy Room.
        MainScript.Score = 160;
        UIScript.AdLock = true;
        Send("UIScript", "ButtonAction", 19);
        Assert.Equal(0, MainScript.ToyIndex[6]);
        UIScript.AdLock = false;
        Send("UIScript", "ButtonAction", 19);
        Assert.Equal("Congratulations!", Text("UIScript TextUI 0"));
        Assert.Equal(1, SaveScript.GameData.IndexData[6]);
        Assert.True(File.Exists(SaveFile));
        Send("UIScript", "ButtonAction", 19);
        Engine.Frame();
        Assert.Equal("Toy Room", Engine.SceneName);
    }

    [Fact]
    public void TheMenusOpenAndCloseTheirPanels()
    {
        Open("Toy Room", 2);
        MainScript.HighScore = 100;
        // Shown joins the alphas of canvases 0 to 4 into one string, such as 01000 when only
        // canvas 1 is visible.
        string Shown() => string.Concat(Enumerable.Range(0, 5).Select(i => Get<CanvasGroup>("UIScript UICanvas " + i).alpha));
        (object, string)[] steps = { (2, "01000"), (6, "00010"), (8, "01000"), (7, "00001"), ("Spanish", "01000"), (4, "10000"), (5, "00100"), (9, "10000") };
        foreach ((object press, string panels) in steps)
        {
            Send("UIScript", press is string ? "ChangeLanguage" : "ButtonAction", press);
            Assert.Equal(panels, Shown());
        }
        // After the language switch the labels read in Spanish, and the choice is in the save
        // data.
        Assert.Equal("Idioma", Text("UIScript UIObject 2.1"));
        Assert.Equal("Spanish", SaveScript.GameData.LangData);
        // A high score of 100 shows medal 1 on the menu.
        Assert.Equal("UIScript Medal 1", Get<Image>("UIScript UIObject 6").sprite.name);
        // Button 30 switches the speaker setting to 1 and records it in the save data.
        Send("UIScript", "ButtonAction", 30);
        Assert.Equal(1, SaveScript.GameData.SpeakerData);
        Assert.Equal("UIScript SpeakerSprite 1", Get<Image>("UIScript UIObject 7").sprite.name);
    }

    [Fact]
    public void APaidPurchaseOwnsThePenguinAndRestoringFindsNothing()
    {
        Open("Toy Room", 2);
        // Penguin 3 is shown in the album, then bought; it becomes the chosen type and is marked
        // owned and bought in the save data.
        Send("UIScript", "AlbumArrange", 3);
        UI.BuyAction(3);
        Assert.Equal(3, MainScript.PenguinType);
        Assert.Equal(1, SaveScript.GameData.BoughtData);
        Assert.Equal(new[] { 1, 0, 0, 1, 0, 0, 0 }, SaveScript.GameData.IndexData);
        Send("UIScript", "ButtonAction", 2);
        // Restoring, after button 2 opens the panel, hides canvas 1 and leaves the owned list as
        // it was.
        Send("UIScript", "RestorePurchases");
        Assert.Equal(0, Get<CanvasGroup>("UIScript UICanvas 1").alpha);
        Assert.Equal(new[] { 1, 0, 0, 1, 0, 0, 0 }, MainScript.ToyIndex);
    }

    [Theory]
    [InlineData(ShowResult.Finished)]
    [InlineData(ShowResult.Skipped)]
    [InlineData(ShowResult.Failed)]
    public void ARewardedAdRecordsItsTimeIsRewardedWhenFinishedAndUnlocksWhateverItsEnd(ShowResult end)
    {
        Open("Toy Room", 2);
        // The ad ends with the given result.
        Advertisement.Result = end;
        CanvasGroup offer = Get<CanvasGroup>("UIScript UICanvas 5");
        offer.alpha = 1;
        Send("UIScript", "ShowRewardedAd");
        // As soon as the ad starts, AdLock is set, the offer is hidden and AdTime is now. The lock
        // clears on the next frame whatever the result.
        Assert.True(UIScript.AdLock);
        Assert.Equal(0, offer.alpha);
        Assert.InRange(DateTime.Now - MainScript.AdTime, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Engine.Frame();
        Assert.False(UIScript.AdLock);
        bool rewarded = end == ShowResult.Finished;
        // Only a finished ad turns UIObject 5.1 to this colour and copies AdTime into the save in
        // minute format.
        Assert.Equal(rewarded, Get<Image>("UIScript UIObject 5.1").color.Equals((Color)new Color32(77, 74, 134, 255)));
        Assert.Equal(rewarded, MainScript.AdTime.ToString("yyyy-MM-dd HH:mm tt") == SaveScript.GameData.TimeData);
    }

    [Fact]
    public void SharingHandsTheScoreToTheShareSheetAndTheTweetAddress()
    {
        Open("Main Room", 3);
        MainScript.Score = 28;
        // With AdLock set, sharing logs nothing. Unlocked, it hands the score text and a
        // screenshot to the share sheet.
        UIScript.AdLock = true;
        Assert.Equal("", Log(() => Send("UIScript", "TweetCall")));
        UIScript.AdLock = false;
        string share = Log(() => Send("UIScript", "TweetCall"));
        Assert.StartsWith("Share sheet: I marched 28 steps in time! Can you march further? https://", share);
        Assert.EndsWith(" (with screenshot)" + Environment.NewLine, share);
        // The tweet variant opens a URL carrying the same text form-encoded, with the English
        // language code.
        string tweet = Log(() => Send("UIScript", "TweetCallAlt"));
        Assert.StartsWith("OpenURL http://twitter.com/intent/tweet?text=I+marched+28+steps+in+time!+Can+you+march+further%3F+https%3A%2F%2F", tweet);
        Assert.EndsWith("&lang=en" + Environment.NewLine, tweet);
    }

    [Fact]
    public void TheCollidersPlayTheFallSequencesAndTheAnimationEventsDoTheirPart()
    {
        Open("Main Room", 3);
        // Fall sets the starting sequence, sends each collider a trigger and records the sequence
        // after each one.
        int[] Fall(int from, params string[] colliders)
        {
            AnimScript.FallIntScript = from;
            return colliders.Select(c => { Send(c, "OnTriggerEnter2D"); return AnimScript.FallIntScript; }).ToArray();
        }
        // From 1: Collider3 gives 2, Collider2 gives 3 then 4, and Collider3 gives 0. From 3:
        // Collider2 gives 4, Collider3 gives 0, and a later Collider2 leaves 0.
        Assert.Equal(new[] { 2, 3, 4, 0 }, Fall(1, "Collider3", "Collider2", "Collider2", "Collider3"));
        Assert.Equal(new[] { 4, 0, 0 }, Fall(3, "Collider2", "Collider3", "Collider2"));

        FallScript events = Get<FallScript>("FallScript");
        foreach (string sound in new[] { "GameOver1", "EggClick" })
        {
            // The clip is cleared first, so the check proves that each event set the first sound
            // effect itself and started it.
            events.Beats[0].clip = null;
            Send("FallScript", sound);
            Engine.Frame();
            Assert.True(events.Beats[0].isPlaying && events.Beats[0].clip == events.SE[0]);
        }
        // In round 1, RoundTextHide leaves the Misc group fully visible.
        MainScript.Round = 1;
        Send("FallScript", "RoundTextHide");
        Assert.Equal(1, events.Misc.alpha);
        // With AnimTrigger set, RoundTextFade sets the animator's IdleTrigger.
        events.AnimTrigger = true;
        Send("FallScript", "RoundTextFade");
        Assert.True(Get<Animator>("FallScript").GetBool("IdleTrigger"));
        Send("FallScript", "DestroyNote");
        // DestroyNote removes its own object, so the name no longer finds it.
        Assert.Null(Engine.Find("FallScript"));
    }

    [Fact]
    public void FacebookActivatesAndResumingResyncsTheRoundOrLeavesACalibration()
    {
        Fresh();
        // Loading the title initializes Facebook when it is not yet initialized, and logs the
        // activation.
        FB.IsInitialized = false;
        Assert.Contains("Facebook: app activated", Log(() => Engine.LoadScene(Scenes.Title)));
        Assert.True(FB.IsInitialized);

        Open("Main Room", 3);
        Until(() => MainScript.Rhythm == 1 && Anim.Beats[1].time > 0.5f);
        // Resuming mid-round shows Syncing and drops Rhythm to 0. Resuming after a share logs an
        // activation and clears ShareBool.
        Send("AnimScript", "OnApplicationPause", false);
        Assert.Equal("Syncing...", Text("AnimScript TextUI 2"));
        Assert.Equal(0, MainScript.Rhythm);
        Log(() => Send("UIScript", "TweetCall"));
        Assert.Contains("Facebook: app activated", Log(() => Send("UIScript", "OnApplicationPause", false)));
        Assert.False(Field<bool>(UI, "ShareBool"));

        // The Tutorial Room with tutorial 101 is left for the Toy Room on resume.
        Open("Tutorial Room", 1, 101);
        Send("UIScript", "OnApplicationPause", false);
        Engine.Frame();
        Assert.Equal("Toy Room", Engine.SceneName);
    }

    [Fact]
    public void ClickingAPenguinChoosesIt()
    {
        Open("Toy Room", 2);
        // PenguinValue decides which penguin a click chooses.
        Get<OnPenguinClick>("OnPenguinClick").PenguinValue = 4;
        Send("OnPenguinClick", "OnMouseDown");
        Assert.Equal(4, MainScript.PenguinType);
    }

    [Fact]
    public void WhatIsSavedLoadsBackWithTheAdTime()
    {
        Open("Toy Room", 2);
        MainScript.ToyIndex = new[] { 1, 0, 1, 0, 0, 0, 1 };
        MainScript.TotalSteps = 1234;
        MainScript.PenguinBought = MainScript.SpeakerType = 1;
        MainScript.PenguinType = 2;
        // The ad time is whole minutes, matching the minute format the save uses.
        MainScript.AdTime = new DateTime(2026, 12, 13, 15, 5, 0);
        UI.SaveSettingData();
        // A second save with PenguinType 99 still loads back 2, so 99 does not replace the saved
        // choice.
        MainScript.PenguinType = 99;
        UI.SaveSettingData();
        string folder = Application.persistentDataPath;
        Fresh();
        Application.persistentDataPath = folder;
        UI.LoadSettingData();
        Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 1 }, MainScript.ToyIndex);
        Assert.Equal(1234, MainScript.TotalSteps);
        Assert.Equal(1, MainScript.PenguinBought);
        Assert.Equal(1, MainScript.SpeakerType);
        Assert.Equal(2, MainScript.PenguinType);
        // The language loads back as English from Open, not the null that Fresh left.
        Assert.Equal("English", MainScript.Language);
        Assert.Equal(new DateTime(2026, 12, 13, 15, 5, 0), MainScript.AdTime);
    }
}
