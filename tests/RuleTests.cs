/*
 * Checks single rules through the Main Room scene, which Play.Open opens in room 3. These are the
 * tempo sequence across rounds and the step track's pitch, that a tap before the first step is
 * ignored, which medal the results show for a score, and how the game-over counter decides when an
 * ad shows. Each test sets statics directly and sends messages instead of playing a whole game.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>The rules that the scenes rest on.</summary>
public class RuleTests
{
    [Fact]
    public void TheTempoClimbsByTwoTo110ThenAlternates90And110FromRound17AndTheStepTrackFollows()
    {
        Open("Main Room", 3);
        // Each Startup call starts the next round, so 18 calls cover rounds 2 to 19. The pitch
        // check ties the step track to tempo / 100.
        float[] tempos = Enumerable.Range(2, 18).Select(round =>
        {
            Anim.StartScript.Startup();
            Assert.Equal(MainScript.Tempo / 100, Anim.Beats[1].pitch, 5);
            return MainScript.Tempo;
        }).ToArray();
        // Rounds 2 to 6 climb from 102 to 110 in steps of two, rounds 7 to 16 hold 110, and rounds
        // 17 to 19 alternate 90, 110, 90.
        Assert.Equal(new float[] { 102, 104, 106, 108, 110, 110, 110, 110, 110, 110, 110, 110, 110, 110, 110, 90, 110, 90 }, tempos);
    }

    [Fact]
    public void ATapOnTheSlotBeforeTheFirstStepIsNeitherScoredNorFailed()
    {
        Open("Main Room", 3);
        // The tap lands on the first frame of Rhythm 4, before any step is due, and must leave
        // Halt and Score at zero; the next proper step then scores one.
        Until(() => MainScript.Rhythm == 4);
        Engine.Touch();
        Engine.Frame();
        Assert.Equal(0, AnimScript.Halt);
        Assert.Equal(0, MainScript.Score);
        Step();
        Assert.Equal(1, MainScript.Score);
    }

    /// <summary>
    /// Scores of 48, 96 and 160 pick medals 0 to 2. At 47 no sprite is set, and the
    /// null-conditional turns that into a null name.
    /// </summary>
    [Theory]
    [InlineData(47, null)]
    [InlineData(48, "AnimScript Medal 0")]
    [InlineData(96, "AnimScript Medal 1")]
    [InlineData(160, "AnimScript Medal 2")]
    public void TheResultsMedalFollowsTheScore(int score, string medal)
    {
        Open("Main Room", 3);
        MainScript.Score = score;
        Send("FallScript", "GameOver2");
        Assert.Equal(medal, Get<Image>("AnimScript UIObject 4").sprite?.name);
    }

    /// <summary>
    /// AdCount counts game overs. From 2, the third one shows an ad and resets the count to 0. A
    /// bought penguin suppresses the ad but still resets. From 1, the count just rises to 2.
    /// </summary>
    [Theory]
    [InlineData(2, 0, true, 0)]
    [InlineData(2, 1, false, 0)]
    [InlineData(1, 0, false, 2)]
    public void EveryThirdGameOverShowsAnAdUnlessAPenguinWasBought(int count, int bought, bool ad, int countAfter)
    {
        Open("Main Room", 3);
        UIScript.AdCount = count;
        MainScript.PenguinBought = bought;
        Anim.GameOver();
        Assert.Equal(ad, Log(() => Send("FallScript", "GameOver2")).Contains("Ad shown"));
        Assert.Equal(countAfter, UIScript.AdCount);
        // One frame later AdLock is clear in every row, so a shown ad must not leave the buttons
        // locked.
        Engine.Frame();
        Assert.False(UIScript.AdLock);
    }
}
