/*
 * Holds the game's shared state as static fields and sets up each round of play. Awake resets
 * Score, Round, TempoUp and the pattern cycle counters. Start then fetches the language source,
 * halts animation and calls Startup for the first round. Startup advances Round, picks the round's
 * tempo and a pair of pattern numbers in PatternType, resets per-round counters, and resyncs the
 * beat counter and synchronizer. It ends by clearing AnimScript.AnimHalt and starting AnimScript2.
 * Rounds 1 to 3 draw from fixed ranges, and from round 4 odd and even rounds each walk their own
 * six-step cycle of pattern families.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainScript : MonoBehaviour
{
    public static float[] MyOffset = new float[2];

    /// <summary>
    /// Tempo is the tempo chosen for the current round, and TrackTempo is reset to 100 on every
    /// Startup call.
    /// </summary>
    public static float Tempo, TrackTempo;

    /// <summary>
    /// The two pattern numbers that Startup picks for each round, in slots 0 and 1.
    /// </summary>
    public static int[] PatternType = new int[2];

    /// <summary>
    /// Room is 0 on the title screen; FallScript.Title sets it to 1 for the tutorial room or 2 for
    /// the toy room. TempoIndex is reset to 1 each round.
    /// </summary>
    public static int TempoIndex, SpeakerType, Room, PenguinBought, TotalEggCount;

    public static int[] ToyIndex = new int[7];
    /// <summary>
    /// Bonus added to 100 at the next Startup call. It rises by 2 per round and is clamped to
    /// 0..10, apart from the late-round overrides.
    /// </summary>
    public static float TempoUp;

    /// <summary>
    /// A Tutorial value other than 0 switches Startup to fixed patterns and tempo. PatternRandom is
    /// a scratch roll that decides which range goes into which PatternType slot.
    /// </summary>
    public static int Rhythm, Tutorial, PatternRandom;

    public GameObject AnimObject;
    public AnimScript AnimScript2;
    public BeatCounter[] CounterScript;
    public BeatSynchronizer SyncScript;
    public GameObject[] UIObject;
    public GameObject[] PenObject;

    /// <summary>
    /// Set by OnPenguinClick, and reset to 0 by FallScript.Title when the tutorial is entered.
    /// </summary>
    public static int PenguinType;
    public static System.DateTime AdTime;

    public static float UpperLim;
    public static float LowerLim;
    public static int Score;
    public static int PartialScore;
    /// <summary>
    /// Zero after Awake; each Startup call adds one before patterns are chosen.
    /// </summary>
    public static int Round;
    public static int HighScore;
    public static int TotalSteps;
    public static int Bank;
    public static string Language;

    /// <summary>
    /// Coroutine form of Startup's closing steps, with pauses. On round 1 outside the tutorial it
    /// waits 0.25 s and then shows the localized Ready text; in the tutorial on rounds other than 1
    /// it waits 1 s. In every case it then resets Rhythm and restarts the animation.
    /// </summary>
    IEnumerator StartDelay()
    {
        if (Tutorial == 0 && Round == 1)
        {
            yield return new WaitForSeconds(0.25f);
            UIObject[0].GetComponent<Text>().text = LangP.getString("Ready");
            UIObject[0].GetComponent<Animator>().SetTrigger("FadeTrigger");
        }
        if(Tutorial != 0 && Round != 1)
        {
            yield return new WaitForSeconds(1f);
        }
        Rhythm = 0;
        AnimScript.AnimHalt = false;
        AnimScript2.Startup();
    }

    public void Startup()
    {
        // The first call yields round 1, because Awake sets Round to 0.
        Round += 1;

        if(Tutorial == 0)
        {
            // Tempo uses the bonus from the previous call before the bonus is raised. For example,
            // rounds 1 to 6 get 100, 102, 104, 106, 108 and 110, and the clamp holds later rounds
            // at 110 until round 16 changes TempoUp.
            Tempo = 100 + TempoUp;
            TempoUp += 2;
            TempoUp = Mathf.Clamp(TempoUp, 0, 10);
                // Random.Range with ints excludes its upper bound, so Range(1,3) yields 1 or 2 and
                // Range(7,10) yields 7 to 9. PatternRandom only swaps which slot gets which range.
                if(Round == 1)
                {
                    PatternRandom = Random.Range(1,3);
                    if(PatternRandom == 1)
                    {
                        PatternType[0] = Random.Range(1,3);
                        PatternType[1] = Random.Range(7,10);
                    }
                    else
                    {
                        PatternType[0] = Random.Range(7,10);
                        PatternType[1] = Random.Range(1,3);
                    }
                }
                else if(Round == 2)
                {
                    PatternRandom = Random.Range(1,3);
                    if(PatternRandom == 1)
                    {
                        // Round 2 pairs a pattern from 3 to 6 with 25 or 26.
                        PatternType[0] = Random.Range(3,7);
                        PatternType[1] = Random.Range(25,27);
                    }
                    else
                    {
                        PatternType[0] = Random.Range(25,27);
                        PatternType[1] = Random.Range(3,7);
                    }
                }
                else if(Round == 3)
                {
                    PatternRandom = Random.Range(1,3);
                    if(PatternRandom == 1)
                    {
                        // The two orders use different ranges: 10 to 12 with 13 to 15, or 13 to 16
                        // with 10 to 12.
                        PatternType[0] = Random.Range(10,13);
                        PatternType[1] = Random.Range(13,16);
                    }
                    else
                    {
                        PatternType[0] = Random.Range(13,17);
                        PatternType[1] = Random.Range(10,13);
                    }
                    // Seeds both cycles: round 4, the first even round, starts at step 1, and
                    // round 5, the first odd round, starts at step 4.
                    RoundIndex[0] = 4;
                    RoundIndex[1] = 1;
                }
            else if (Round >= 4)
            {
                    // Even rounds step RoundIndex[1] and odd rounds step RoundIndex[0], through
                    // the same table. Step 1 puts one pattern from 1 to 6 in both slots, step 2
                    // uses one of the round 1 or round 2 pairings, and step 3 uses round 3's
                    // pairing. Step 4 gives 24 twice, step 5 pairs 20 with 17 to 19, and step 6
                    // pairs 21, 22 or 23 with a number from 21 to 23. For example, rounds 4, 6 and
                    // 8 use steps 1, 2 and 3, while rounds 5, 7 and 9 use steps 4, 5 and 6.
                    if(Round % 2 == 0)
                    {
                        if(RoundIndex[1] == 1)
                        {
                            PatternType[0] = Random.Range(1,7);
                            PatternType[1] = PatternType[0];
                            RoundIndex[1]++;
                        }
                        else if(RoundIndex[1] == 2)
                        {
                            PatternRandom = Random.Range(1,5);
                            if(PatternRandom == 1)
                            {
                                PatternType[0] = Random.Range(1,3);
                                PatternType[1] = Random.Range(7,10);
                            }
                            else if(PatternRandom == 2)
                            {
                                PatternType[0] = Random.Range(7,10);
                                PatternType[1] = Random.Range(1,3);
                            }
                            else if(PatternRandom == 3)
                            {
                                PatternType[0] = Random.Range(3,7);
                                PatternType[1] = Random.Range(25,27);
                            }
                            else
                            {
                                PatternType[0] = Random.Range(25,27);
                                PatternType[1] = Random.Range(3,7);
                            }
                            RoundIndex[1]++;
                        }
                        else if(RoundIndex[1] == 3)
                        {
                            PatternRandom = Random.Range(1,3);
                            if(PatternRandom == 1)
                            {
                                PatternType[0] = Random.Range(10,13);
                                PatternType[1] = Random.Range(13,16);
                            }
                            else
                            {
                                PatternType[0] = Random.Range(13,17);
                                PatternType[1] = Random.Range(10,13);
                            }
                            RoundIndex[1]++;
                        }
                        else if(RoundIndex[1] == 4)
                        {
                            PatternType[0] = 24;
                            PatternType[1] = 24;
                            RoundIndex[1]++;
                        }
                        else if(RoundIndex[1] == 5)
                        {
                            PatternRandom = Random.Range(1,3);
                            if(PatternRandom == 1)
                            {
                                PatternType[0] = 20;
                                PatternType[1] = Random.Range(17,20);
                            }
                            else
                            {
                                PatternType[0] = Random.Range(17,20);
                                PatternType[1] = 20;
                            }
                            RoundIndex[1]++;
                        }
                        else if(RoundIndex[1] == 6)
                        {
                            PatternRandom = Random.Range(1,4);
                            if(PatternRandom == 1)
                            {
                                PatternType[0] = 21;
                                PatternType[1] = Random.Range(22,24);
                            }
                            else if(PatternRandom == 2)
                            {
                                PatternType[0] = 22;
                                PatternType[1] = Random.Range(21,24);
                            }
                            else{
                                PatternType[0] = 23;
                                PatternType[1] = Random.Range(21,23);
                            }
                            RoundIndex[1]++;
                        }
                        // After step 6 the index passes 6 and wraps to 1, so each cycle repeats
                        // every six of its own rounds.
                        if(RoundIndex[1] > 6)
                        {
                            RoundIndex[1] = 1;
                        }
                        // Even rounds from 12 on set camera mode 2. Even rounds 4 to 10 keep
                        // whatever value the previous odd round set.
                        if(Round >= 12)
                        {
                            AnimScript.CameraSwitch = 2;
                        }
                        // This runs after this round's tempo is computed, so it lowers only the
                        // next round. Round 17 gets 100 - 10 = 90, and the clamp then raises
                        // TempoUp back to 0 before the odd-round branch sets it to 10.
                        if(Round >= 16)
                        {
                            TempoUp = -10;
                        }
                    }
                    else
                    {
                        if(RoundIndex[0] == 1)
                        {
                            PatternType[0] = Random.Range(1,7);
                            PatternType[1] = PatternType[0];
                            RoundIndex[0]++;
                        }
                        else if(RoundIndex[0] == 2)
                        {
                            PatternRandom = Random.Range(1,5);
                            if(PatternRandom == 1)
                            {
                                PatternType[0] = Random.Range(1,3);
                                PatternType[1] = Random.Range(7,10);
                            }
                            else if(PatternRandom == 2)
                            {
                                PatternType[0] = Random.Range(7,10);
                                PatternType[1] = Random.Range(1,3);
                            }
                            else if(PatternRandom == 3)
                            {
                                PatternType[0] = Random.Range(3,7);
                                PatternType[1] = Random.Range(25,27);
                            }
                            else
                            {
                                PatternType[0] = Random.Range(25,27);
                                PatternType[1] = Random.Range(3,7);
                            }
                            RoundIndex[0]++;
                        }
                        else if(RoundIndex[0] == 3)
                        {
                            PatternRandom = Random.Range(1,3);
                            if(PatternRandom == 1)
                            {
                                PatternType[0] = Random.Range(10,13);
                                PatternType[1] = Random.Range(13,16);
                            }
                            else
                            {
                                PatternType[0] = Random.Range(13,17);
                                PatternType[1] =  Random.Range(10,13);
                            }
                            RoundIndex[0]++;
                        }
                        else if(RoundIndex[0] == 4)
                        {
                            PatternType[0] = 24;
                            PatternType[1] = 24;
                            RoundIndex[0]++;
                        }
                        else if(RoundIndex[0] == 5)
                        {
                            PatternRandom = Random.Range(1,3);
                            if(PatternRandom == 1)
                            {
                                PatternType[0] = 20;
                                PatternType[1] = Random.Range(17,20);
                            }
                            else
                            {
                                PatternType[0] = Random.Range(17,20);
                                PatternType[1] = 20;
                            }
                            RoundIndex[0]++;
                        }
                        else if(RoundIndex[0] == 6)
                        {
                            PatternRandom = Random.Range(1,4);
                            if(PatternRandom == 1)
                            {
                                PatternType[0] = 21;
                                PatternType[1] = Random.Range(22,24);
                            }
                            else if(PatternRandom == 2)
                            {
                                PatternType[0] = 22;
                                PatternType[1] = Random.Range(21,24);
                            }
                            else{
                                PatternType[0] = 23;
                                PatternType[1] = Random.Range(21,23);
                            }
                            RoundIndex[0]++;
                        }
                        if(RoundIndex[0] > 6)
                        {
                            RoundIndex[0] = 1;
                        }
                        // From round 17, each odd round sets TempoUp to 10 and each even round
                        // sets it to -10. The tempo then alternates between 90 on odd rounds and
                        // 110 on even rounds.
                        if(Round >= 17)
                        {
                            AnimScript.CameraSwitch = 2;
                            TempoUp = 10;
                        }
                        else
                        {
                            AnimScript.CameraSwitch = 1;
                        }
                    }
            }
        }
        else
        {
            // Tutorial rounds ignore TempoUp and RoundIndex. The first call plays pattern 1 twice,
            // and every later call pins Round at 2 and plays pattern 2 twice.
            if(Round == 1)
            {
                PatternType[0] = 1;
                PatternType[1] = 1;
                Tempo = 100;
            }
            else
            {
                Round = 2;
                PatternType[0] = 2;
                PatternType[1] = 2;
                Tempo = 100;
            }
        }

            // Per-round resets come first; both resyncs then run after this round's Tempo and
            // PatternType are set.
            TrackTempo = 100;
            TempoIndex = 1;

            PartialScore = 0;
            CounterScript[0].ReSync();
            SyncScript.Resync();

        // The localized Ready text fades in only on the first round outside the tutorial.
        if(Tutorial == 0 && Round == 1)
        {
            UIObject[0].GetComponent<Text>().text = LangP.getString("Ready");
            UIObject[0].GetComponent<Animator>().SetTrigger("FadeTrigger");
        }
        // Clearing AnimHalt and starting the animation come last, after all the round state is in
        // place.
        Rhythm = 0;
        AnimScript.AnimHalt = false;
        AnimScript2.Startup();
    }

    public void Awake()
    {
        // Awake runs before Start, so the Startup call in Start begins at round 1.
        Score = 0;
        Round = 0;
        TempoUp = 0;
        // Both slots stay zero until round 3 seeds them, and rounds 1 to 3 never read them.
        RoundIndex = new int[2]{0,0};
    }

    /// <summary>
    /// Cycle positions 1 to 6, with slot 0 for odd rounds from 5 and slot 1 for even rounds from 4.
    /// The array is per instance, while Round is static.
    /// </summary>
    int[] RoundIndex = new int[2];

    /// <summary>
    /// Language lookup copied from UIScript in Start and used for the Ready text.
    /// </summary>
    Lang LangP;
    void Start()
    {
        // This must happen before Startup, which reads LangP on round 1 outside the tutorial.
        LangP = UIScript.LangP;
        // Animation is halted first, and Startup clears AnimHalt once the round is set up.
        AnimScript.AnimHalt = true;
        AnimScript.Halt = 2;
        Startup();
    }
}
