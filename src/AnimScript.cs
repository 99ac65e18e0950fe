/*
 * Runs one round of a tap-along rhythm game. It merges two beat patterns into a 32-slot step mask,
 * counts in and schedules the audio tracks, and plays a demonstration phrase. It then judges each
 * tap against the pattern's slot times until sixteen steps clear the round or a tap misses. Each
 * frame, Update works from two inputs: the first touch, whose time on the Beats[1] clock is stored
 * in BeatFloat, and the BeatObserver's OnBeat flag. From these it moves MainScript.Rhythm from 0
 * (count-in) through 5. Update ignores beats until Startup has fetched beatObserver and set
 * BeatCounterLock. After a clear, the fade ends in BeatsFade, which builds the next pattern.
 * Tutorial and calibration modes, keyed by MainScript.Tutorial, reuse the same states, record tap
 * times in BeatSample, and turn them into MainScript.MyOffset in TutorialDelay.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class AnimScript : MonoBehaviour {
	
	/// <summary>
	/// Roles as used below: [0] is the backing track from RegTrackA, [1] is the step track whose
	/// playback time is the clock for every tap, [2] and [3] are the two pattern halves, and [4]
	/// plays the clear sound.
	/// </summary>
	public AudioSource[] Beats;
	
	public static Color[] SkyColor = new Color[2];
	
	/// <summary>
	/// Tap-time samples for offset calibration. The two 18-tap tutorial stages fill all 36 entries,
	/// and standalone calibration reads only the first 18.
	/// </summary>
	private float[] BeatSample = new float[36];
	
	private int SampleCount = 0;
	
	/// <summary>
	/// Offset saved before tutorial or calibration zeroes it, so a calibration whose samples spread
	/// too widely can put it back.
	/// </summary>
	private float OldOffset;
	
	/// <summary>
	/// Keeps the resync branch from re-triggering the idle animations on every drifting beat; the
	/// next demonstration slot clears it.
	/// </summary>
	private bool SyncBool = false;
	
	public static int FirstRoundCount = 0;
	
	public GameObject[] UIObject;
	
	public MainScript StartScript;
	
	public Animator[] PenAnim;
	public Sprite[] Medal;
	
	/// <summary>
	/// Animator parameter names are hashed once, so the per-frame calls skip string lookups.
	/// </summary>
	private int BlopTriggerX = Animator.StringToHash("BlopTrigger");
	private int AutoTriggerX = Animator.StringToHash("AutoTrigger");
	private int WalkTriggerX = Animator.StringToHash("WalkTrigger");
	private int FallTriggerX = Animator.StringToHash("FallTrigger");
	private int DefaultTriggerX = Animator.StringToHash("DefaultTrigger");
	private int Default2X = Animator.StringToHash("Default2");
	private int BleepTriggerX = Animator.StringToHash("BleepTrigger");
	private int FallIntX = Animator.StringToHash("FallInt");
	private int StepIntX = Animator.StringToHash("StepInt");
	private int AnimIntX = Animator.StringToHash("AnimInt");
	private int NoteTriggerX = Animator.StringToHash("NoteTrigger");
	private int OKTriggerX = Animator.StringToHash("OKTrigger");
	private int GameOverTriggerX = Animator.StringToHash("GameOverTrigger");
	
	/// <summary>
	/// Toggles between 0 and 1 on each automatic step in Rhythm 5; GameOver copies it into the
	/// partners' StepInt.
	/// </summary>
	public static int WalkIntScript;
	
	/// <summary>
	/// 1 means a step slot has passed with no scoring tap yet (a tap clears it). 3 means an early
	/// tap or one more than 2 s late, which ends the game with the lead figure falling.
	/// </summary>
	public static int FallIntScript;
	
	private BeatObserver beatObserver;

	/// <summary>
	/// In Rhythm 0 this counts count-in beats up to BeatRef; afterwards it is the index into
	/// CustomPattern[CurrentLength] of the slot being played or expected.
	/// </summary>
	private int BeatCount;
	
	private int StepCount;
	
	private float OverSpeed;
	
	/// <summary>
	/// Position 0..31 within the 32-slot bar, advanced once per OnBeat and wrapping from 31 back to
	/// 0.
	/// </summary>
	private int BeatNum = 0;
	
	/// <summary>
	/// Count-in length in beats: 8 normally, 12 after a resync, 72 or 48 at tutorial start, and 20
	/// for later tutorial stages.
	/// </summary>
	private int BeatRef;
	
	private float BeatFloat = 0;
	
	/// <summary>
	/// Beats[1] time of the first slot the player must hit, set when the demonstration hands over.
	/// </summary>
	private float FirstFloat = 0;
	
	/// <summary>
	/// Beats[1] time of the last countdown slot; a tap near it is tolerated rather than judged.
	/// </summary>
	private float PrevFloat = 0;
	
	/// <summary>
	/// How early, in seconds, a tap may land before its slot and still count.
	/// </summary>
	private float LimitFloat = 0.1f;
	
	/// <summary>
	/// Entries 1..26 list slot numbers in the 32-slot bar; entry 0 is rebuilt as a 0/1 mask of the
	/// slots in play.
	/// </summary>
	private int[][] BeatPattern = new int[27][];
	
	/// <summary>
	/// CustomPattern[n] has n entries, so CurrentLength selects the buffer of matching size for the
	/// merged pattern.
	/// </summary>
	private int[][] CustomPattern = new int[10][];
	
	private int[] CurrentPattern = new int[2];

	private float OutRef;

	private float AbsRef;
	
	/// <summary>
	/// Countdown shared by the circle display and step counting: 5..1 before the first step, then
	/// 15 down to 0 for the remaining steps of a round.
	/// </summary>
	public static int RSCount = 0;
	
	/// <summary>
	/// 1 while a touch has been recorded but not yet processed; the touch reader only accepts a new
	/// one at 0.
	/// </summary>
	private int TouchCount = 0;
	
	private bool FirstTouch = false;
	
	private Color[] NoteColor = new Color[6];

	private int BackMoveCount = 0;
	
	/// <summary>
	/// Number of slots in the merged pattern, which is half of each source pattern's entries, or 9
	/// for pattern 24.
	/// </summary>
	private int CurrentLength = 0;
	
	/// <summary>
	/// Keeps Update from reading beatObserver until Startup has assigned it.
	/// </summary>
	private bool BeatCounterLock = false;
	
	/// <summary>
	/// 0 means taps are judged. 1 means the game was just lost, and the next tap only plays an
	/// animation. 2 means touches are ignored.
	/// </summary>
	public static int Halt = 0;
	
	/// <summary>
	/// Set when sixteen steps have run or a tutorial stage clears; while true, OnBeat is ignored.
	/// </summary>
	public static bool AnimHalt = false;
	
	/// <summary>
	/// Round-clear sequence: 0 playing, 1 just cleared, 2 fading out, 3 faded and handed to
	/// BeatsFade.
	/// </summary>
	private int ClearStop = 0;
	
	/// <summary>
	/// While true during play, the music tracks fade out so the player keeps stepping without them;
	/// CameraSwitch selects how many steps that lasts.
	/// </summary>
	private bool CameraBool = false;
	
	public static int CameraSwitch = 0;
	
	public UIScript UIScriptB;
	
	public BeatCounter DownCounter;
	
	public AudioClip[] RegTrackA;
	
	public AudioClip[] StepTrack;
	
	public AudioClip[] InitTrackB;
	
	public GameObject[] Misc;
	
	private GameObject NoteObject;
	
	public GameObject BackParent;
	
	public Animator[] BackAnim;
	
	
	public Sprite[] SkySprite;
	
	public Sprite[] CircleSprite;
	
	public Image RSImage;
	
	public SpriteRenderer[] SkyRender;
	
	public Color myColor;
	
	private int RandomColor;
	
	public Text[] TextUI;
	
	public CanvasGroup[] CanvasUI;
	
	/// <summary>
	/// Indexed by MainScript.PenguinType while syncing, and at [6] once the count-in reaches its
	/// last four beats.
	/// </summary>
	private Color32[] BGTextColor = new Color32[7];
	
	private Lang LangP;
	
	
	public void Awake () {
		// Thirty-two zeroed slots, filled with 1s wherever the merged pattern has a step.
		BeatPattern[0] = new int[32];
		
		BeatPattern[1] = new int[]{2, 6, 10, 14, 18, 22, 26, 30};
		BeatPattern[2] = new int[]{2, 4, 10, 12, 18, 20, 26, 28};
		BeatPattern[3] = new int[]{2, 6, 12, 14, 18, 22, 28, 30};
		BeatPattern[4] = new int[]{2, 6, 8, 14, 18, 22, 24, 30};
		BeatPattern[5] = new int[]{2, 4, 10, 14, 18, 20, 26, 30};
		BeatPattern[6] = new int[]{2, 8, 10, 14, 18, 24, 26, 30};
		
		BeatPattern[7] = new int[]{6, 14, 22, 30};
		BeatPattern[8] = new int[]{2, 10, 18, 26};
		BeatPattern[9] = new int[]{4, 12, 20, 28};
		BeatPattern[10] = new int[]{10, 14, 26, 30};
		BeatPattern[11] = new int[]{10, 12, 26, 28};
		BeatPattern[12] = new int[]{12, 14, 28, 30};
		
		BeatPattern[13] = new int[]{2, 4, 6, 8, 18, 20, 22, 24};
		BeatPattern[14] = new int[]{2, 4, 6, 14, 18, 20, 22, 30};
		BeatPattern[15] = new int[]{2, 4, 12, 14, 18, 20, 28, 30};
		BeatPattern[16] = new int[]{2, 10, 12, 14, 18, 26, 28, 30};
		
		BeatPattern[17] = new int[]{2, 7, 18, 23};
		BeatPattern[18] = new int[]{7, 9, 23, 25};
		BeatPattern[19] = new int[]{2, 11, 18, 27};
		BeatPattern[20] = new int[]{3, 9, 19, 25};
		BeatPattern[21] = new int[]{5, 13, 21, 29};
		BeatPattern[22] = new int[]{3, 13, 19, 29};
		BeatPattern[23] = new int[]{3, 11, 19, 27};
		
		// The only pattern with nine entries; BeatsFade copies it whole instead of halving it.
		BeatPattern[24] = new int[]{2, 6, 10, 12, 16, 20, 24, 28, 30};
		BeatPattern[25] = new int[]{4, 8, 10, 14, 20, 24, 26, 30};
		BeatPattern[26] = new int[]{4, 8, 12, 14, 20, 24, 28, 30};

		CustomPattern[0] = new int[1];
		CustomPattern[1] = new int[1];
		CustomPattern[2] = new int[2];
		CustomPattern[3] = new int[3];
		CustomPattern[4] = new int[4];
		CustomPattern[5] = new int[5];
		CustomPattern[6] = new int[6];
		CustomPattern[7] = new int[7];
		CustomPattern[8] = new int[8];
		CustomPattern[9] = new int[9];
		
		NoteColor[0] = Color.cyan;
		NoteColor[1] = Color.blue;
		NoteColor[2] = Color.yellow;
		NoteColor[3] = Color.green;
		NoteColor[4] = Color.magenta;
		NoteColor[5] = Color.red;

		BGTextColor[0] = new Color32(000,000,000,255);
		BGTextColor[1] = new Color32(255,255,255,255);
		BGTextColor[2] = new Color32(000,000,000,255);
		BGTextColor[3] = new Color32(000,000,000,255);
		BGTextColor[4] = new Color32(000,000,000,255);
		BGTextColor[5] = new Color32(000,000,000,255);
		BGTextColor[6] = new Color32(000,000,000,255);
	}
	
	public void Start () {
		LangP = UIScript.LangP;
		
		BackMoveCount = -1;
		
		SampleCount = 0;
		CurrentLength = 0;

		// Flips each time the component starts; the count-in uses it with the round's parity to
		// pick the RegTrackA clip.
		if (UIScript.CoinToss == 1) {
			UIScript.CoinToss = 0;
		} else {
			UIScript.CoinToss = 1;
		}
		
		if (FirstRoundCount == 0) {
			FirstRoundCount = 1;
		}
		
		if (MainScript.Tutorial == 0) {
			// The integer Random.Range excludes its upper bound, so one of patterns 2..6 is used
			// for both halves.
			CurrentPattern[0] = Random.Range(2, 7);
			CurrentPattern[1] = CurrentPattern[0];
			BeatRef = 8;
		} else if (MainScript.Tutorial == 1) {
			CurrentPattern[0] = 1;
			CurrentPattern[1] = 1;
			BeatRef = 72;
		} else {
			CurrentPattern[0] = 1;
			CurrentPattern[1] = 1;
			BeatRef = 48;
		}
		
		// Each half contributes half its entries. With two eight-entry patterns this is 4 + 4 = 8,
		// selecting CustomPattern[8].
		CurrentLength = BeatPattern[CurrentPattern[0]].Length/2 + BeatPattern[CurrentPattern[1]].Length/2;
		
		for (int i = 0; i <= CustomPattern[CurrentLength].Length - 1; i++) {
			CustomPattern[CurrentLength][i] = 0;
		}
		
		// The first half comes from CurrentPattern[0], the rest from the tail of
		// CurrentPattern[1]. For pattern 2 twice, the result is {2, 4, 10, 12, 18, 20, 26, 28}.
		for (int i = 0; i <= CustomPattern[CurrentLength].Length - 1; i++) {
			if (i < BeatPattern[CurrentPattern[0]].Length/2) {
				CustomPattern[CurrentLength][i] = BeatPattern[CurrentPattern[0]][i];
			} else {
				CustomPattern[CurrentLength][i] = BeatPattern[CurrentPattern[1]][i + BeatPattern[CurrentPattern[1]].Length/2 - BeatPattern[CurrentPattern[0]].Length/2];
			}
		}
		
		for (int i = 0; i <= 31; i++) {
			BeatPattern[0][i] = 0;
		}
		
		// Marks each merged slot in the mask, so BeatPattern[0][BeatNum] == 1 tells Update that a
		// step falls on this beat.
		foreach (int i in CustomPattern[CurrentLength]) {
			BeatPattern[0][i] = 1;
		}

		OldOffset = MainScript.MyOffset[MainScript.SpeakerType];
		
		if (MainScript.Tutorial != 0) {
			Beats[1].clip = StepTrack[0];
			Beats[2].clip = InitTrackB[CurrentPattern[0]];
			Beats[3].clip = InitTrackB[CurrentPattern[1]];
			
			
			// With the offset zeroed, tutorial tracks are scheduled unshifted while tap samples
			// are taken.
			MainScript.MyOffset[MainScript.SpeakerType] = 0;
		} else {
			Beats[1].clip = StepTrack[0];
			Beats[2].clip = InitTrackB[CurrentPattern[0]];
			Beats[3].clip = InitTrackB[CurrentPattern[1]];
		}
		
		CameraBool = false;
	}

	public void Startup () {
		TouchCount = 0;
		StepCount = 0;
		
		FirstTouch = false;
		
		// Must be set before BeatCounterLock goes true at the end of this method, because Update
		// dereferences it once the lock is on.
		beatObserver = GetComponent<BeatObserver>();

		UpdateUI();

		TextUI[1].text = MainScript.HighScore.ToString();
		
		
		
		if (MainScript.Round == 1 || MainScript.Tutorial > 0) {
			for (int i = 0; i <= 2; i++) {
				PenAnim[i].SetTrigger(DefaultTriggerX);
				PenAnim[i].SetInteger(StepIntX, 0);
			}
		} else {
			for (int i = 0; i <= 2; i++) {
				PenAnim[i].SetTrigger(Default2X);
				PenAnim[i].SetInteger(StepIntX, 0);
			}
		}

		if (MainScript.Tutorial == 0) {
			SampleCount = 0;
			BeatRef = 8;
		}
	
		if (MainScript.Round >= 6) {
			LimitFloat = 0.1f;
		} else {
			LimitFloat = 0.1f;
		}

		BeatFloat = 0f;
		
		BeatCount = 0;
		
		WalkIntScript = 0;
		FallIntScript = 0;
		
		// The tracks start silent. Update's fade raises them by 1 per second, and the count-in
		// sets its own starting volumes.
		Beats[0].volume = 0f;
		Beats[1].volume = 0f;
		Beats[2].volume = 0f;
		Beats[3].volume = 0f;

		// Matching every pitch to Beats[1] keeps the audible tracks running at the same rate as
		// the clock taps are measured against.
		Beats[0].pitch = Beats[1].pitch;
		Beats[2].pitch = Beats[1].pitch;
		Beats[3].pitch = Beats[1].pitch;
		
		MainScript.PartialScore = 0;
		
		if (MainScript.Tutorial == 1 || MainScript.Tutorial == 101) {
			StartCoroutine(TutorialDelay());
		}
		
		BeatCounterLock = true;
	}

	public void Colorize () {
		RandomColor = Random.Range(0, 6);
		myColor = NoteColor[RandomColor];
	}

	public void UpdateUI () {
		TextUI[0].text = MainScript.Score.ToString();
	}

	/// <summary>
	/// Plays the fall matching FallIntScript, records high score and lifetime steps, and shows the
	/// game-over label. Callers set Halt to 1 around this call.
	/// </summary>
	public void GameOver () {
		
		BackAnim[5].SetTrigger("RSIdle");
		
		CameraBool = false;
		CameraSwitch = 0;

		Beats[1].Stop();

		// For a missed or late step, the partners walk (if nothing was scored) or hold their step
		// pose, and partner [2] falls.
		if (FallIntScript == 1) {
			if (MainScript.PartialScore == 0) {
				for (int i = 1; i <= 2; i++) {
					if (MainScript.PenguinType == 5) {
						PenAnim[i].SetInteger(AnimIntX, 2);
					} else {
						PenAnim[i].SetInteger(AnimIntX, 1);
					}
					PenAnim[i].SetTrigger(WalkTriggerX);
				}
			} else {
				for (int i = 1; i <= 2; i++) {
					PenAnim[i].SetInteger(StepIntX, WalkIntScript);
				}
			}
			
			PenAnim[2].SetInteger(FallIntX, 1);
			PenAnim[2].SetTrigger(FallTriggerX);
		}
		
		// For an early or very late tap, the lead figure [0] falls and the pattern tracks stop.
		if (FallIntScript == 3) {
			PenAnim[0].SetInteger(FallIntX, 5);
			PenAnim[0].SetTrigger(FallTriggerX);
			Beats[2].Stop();
			Beats[3].Stop();
		}
		
		BackMoveCount = 0;
		
		UIScript.AdCount++;
		
		if (MainScript.Score > MainScript.HighScore) {
			MainScript.HighScore = MainScript.Score;
		}
		
		// Lifetime steps grow by this game's score and are clamped to eight digits.
		MainScript.TotalSteps = MainScript.TotalSteps + MainScript.Score;
		MainScript.TotalSteps = Mathf.Clamp(MainScript.TotalSteps, 0, 99999999);

		UIObject[1].GetComponent<Text>().text = LangP.getString("GameOver");
		UIObject[1].GetComponent<Animator>().SetTrigger(GameOverTriggerX);
	}

	private void Update () {

		if (Input.touchCount > 0) {
			// Only the first touch of a frame is taken, and only when no tap is pending and Halt
			// is below 2. Its time on the Beats[1] clock becomes BeatFloat.
			if (Input.GetTouch(0).phase == TouchPhase.Began && Halt < 2 && TouchCount == 0) {
				BeatFloat = Beats[1].time;
				TouchCount = 1;
			}
		}
		
		//part of fade-in and fade-out
		if (MainScript.Rhythm > 0 && Halt == 0 && CameraBool) {
			Beats[0].volume = Beats[0].volume - 1f * Time.deltaTime;
			Beats[2].volume = Beats[2].volume - 1f * Time.deltaTime;
			Beats[3].volume = Beats[3].volume - 1f * Time.deltaTime;
		} else if (ClearStop == 0) {
			Beats[0].volume = Beats[0].volume + 1f * Time.deltaTime;
			Beats[2].volume = Beats[2].volume + 1f * Time.deltaTime;
			Beats[3].volume = Beats[3].volume + 1f * Time.deltaTime;
		}
		
		//part of fade-in and fade-out
		if (ClearStop == 2) {
			Beats[0].volume = Beats[0].volume - 0.5f * Time.deltaTime;
			Beats[2].volume = Beats[2].volume - 0.5f * Time.deltaTime;
			Beats[3].volume = Beats[3].volume - 0.5f * Time.deltaTime;
			// The comparison with exactly 0 relies on the volume stopping at its floor of 0. That
			// moment starts the next round through BeatsFade.
			if (Beats[0].volume == 0) {
				ClearStop = 3;
				BeatsFade();
			}
		}
		
		if (BeatCounterLock && (beatObserver.beatMask & SynchronizerData.BeatType.OnBeat) == SynchronizerData.BeatType.OnBeat && !AnimHalt) {
			// BeatNum runs 1..31 and then 0, so it always indexes one of the 32 mask slots.
			if (BeatNum <= 30) {
				BeatNum++;
			} else {
				BeatNum = 0;
			}
			
			
			
			// Drift check, run only on beats 2..29 of normal play. Beats[1] must be within 0.15 s
			// of BeatNum slots of 15/TrackTempo seconds each. For example, at a tempo where a slot
			// lasts 0.15 s, beat 10 expects 1.5 s.
			if (BeatNum >= 2 && BeatNum <= 29 && MainScript.Rhythm >= 1 && MainScript.Rhythm <= 3 && MainScript.Tutorial == 0) {
				OutRef = BeatNum*(15/MainScript.TrackTempo);
				// Before Beats[3] has started, or for pattern 24, the gap is forced to 2.4 s so
				// only the Beats[1] test applies.
				if(Beats[3].time == 0 || CurrentPattern[0] == 24){
					AbsRef = 2.4f;
				}
				else{
					AbsRef = Mathf.Abs(Beats[2].time - Beats[3].time);
				}
				// Beats[2] and Beats[3] must stay 2.38 to 2.42 s apart. Failing either test sends
				// play back to a 12-beat count-in with the tracks stopped and touches off.
				if (Beats[1].time < OutRef - 0.15f || Beats[1].time > OutRef+0.15f || AbsRef <= 2.38f || AbsRef >= 2.42f) {
					TextUI[2].color = BGTextColor[MainScript.PenguinType];
					
					BeatRef = 12;
					BeatCount = 0;
					SampleCount = 0;
					
					MainScript.Rhythm = 0;

					BackAnim[5].SetTrigger("RSIdle");
					
					if (!SyncBool) {
						for (int i = 0; i <= 2; i++) {
							PenAnim[i].SetTrigger(Default2X);
							PenAnim[i].SetInteger(StepIntX, 0);
						}
						SyncBool = true;
					}
					
					TextUI[2].text = "Syncing...";
					Beats[0].Stop();
					Beats[2].Stop();
					Beats[3].Stop();
					Halt = 2;
				}
			}
			
			
			
			if (MainScript.Rhythm == 0 && BeatCount < BeatRef) {
				BeatCount++;
				// Four beats before the count-in ends, the tracks are scheduled on the DSP clock
				// so they start together regardless of frame timing.
				if (BeatCount == BeatRef - 4) {
					
					TextUI[2].color = BGTextColor[6];
					
					// Coin toss and round parity together alternate between the two RegTrackA
					// clips; the tutorial always uses the first.
					if (UIScript.CoinToss == 1) {
						if (MainScript.Round % 2 == 0) {
							Beats[0].clip = RegTrackA[1];
						} else {
							Beats[0].clip = RegTrackA[0];
						}
					} else {
						if (MainScript.Round % 2 == 0) {
							Beats[0].clip = RegTrackA[0];
						} else {
							Beats[0].clip = RegTrackA[1];
						}
					}
					
					if(MainScript.Tutorial > 0){
						Beats[0].clip = RegTrackA[0];
					}
					
					double DspNow = AudioSettings.dspTime;
					
					float LeadIn = 75 / MainScript.Tempo;
					float HalfBar = 240 / MainScript.Tempo;
					
					if(MainScript.Tutorial != 2 && MainScript.Tutorial != 102) {
						// The audible tracks are pulled earlier by the speaker's offset, while
						// Beats[1], the tap clock, starts unshifted at DspNow + LeadIn.
						Beats[0].PlayScheduled(DspNow + LeadIn - MainScript.MyOffset[MainScript.SpeakerType]);
						Beats[0].volume = 0f;
					}
							
					if(CurrentPattern[0] == 24){
						// 420/TrackTempo is 28 slots of 15/TrackTempo, converted to samples at
						// 44100 Hz. It matches BeatNum 28 being set when the count-in ends.
						Beats[1].timeSamples = (int)(44100 * (420 / MainScript.TrackTempo));
						Beats[2].timeSamples = (int)(44100 * (420 / MainScript.TrackTempo));
						Beats[3].timeSamples = (int)(44100 * (420 / MainScript.TrackTempo));
					} else {
						Beats[1].timeSamples = 0;
						Beats[2].timeSamples = 0;
						Beats[3].timeSamples = 0;
					}
					
					Beats[2].PlayScheduled(DspNow + LeadIn - MainScript.MyOffset[MainScript.SpeakerType]);
					Beats[2].volume = 1f;
					// Beats[3] starts 240/Tempo seconds after Beats[2], which is the 2.4 s gap the
					// drift check expects when Tempo is 100.
					Beats[3].PlayScheduled(DspNow + LeadIn + HalfBar - MainScript.MyOffset[MainScript.SpeakerType]);
					Beats[3].volume = 1f;
					Beats[1].PlayScheduled(DspNow + LeadIn);
					Beats[1].volume = 0f;
					
					TextUI[2].text = string.Empty;
					
				}
			} else if (MainScript.Rhythm == 0 && MainScript.PartialScore == 0) {
				if (CurrentPattern[0] == 24) {
					BeatNum = 28;
					BeatCount = 8;
				} else {
					BeatNum = 0;
					BeatCount = 0;
				}
				
				Halt = 0;
				MainScript.Rhythm = 1;
				if (MainScript.Tutorial == 2) {
					TextUI[3].text = LangP.getString("Tutorial1D");
				} else if (MainScript.Tutorial == 5) {
					TextUI[3].text = LangP.getString("Tutorial3C");
				} else if (MainScript.Tutorial == 8) {
					TextUI[3].text = LangP.getString("Tutorial4C");
				} else if (MainScript.Tutorial == 102) {
					TextUI[3].text = LangP.getString("CalibrationC");
				}
				TouchCount = 0;
				ClearStop = 0;
			} else if (BeatPattern[0][BeatNum] == 1 && MainScript.Rhythm == 1) {
				BeatCount = BeatCount + 1;
				if (BeatCount > CurrentLength - 1) {
					BeatCount = 0;	
				}
				if (MainScript.Tutorial == 0) {
					for (int i = 1; i <= 2; i++) {
						PenAnim[i].SetTrigger(BlopTriggerX);
					}
					
					SampleCount++;
				
					if (SampleCount == (CurrentLength * 2) - 1) {
						PenAnim[0].ResetTrigger(BleepTriggerX);
						PenAnim[0].ResetTrigger(BlopTriggerX);
						PenAnim[0].ResetTrigger(WalkTriggerX);
						MainScript.Rhythm = 2;
					}
					
					
				} else {
					UIObject[4].GetComponent<Text>().text = LangP.getString("Tutorial2A");
					BackAnim[4].SetTrigger("TextTrigger");
				}
				
				
				if (MainScript.Tutorial == 0) {
					TextUI[6].text = string.Empty;
				}
				SyncBool = false;
				
				// The lead figure pulses along only when no tap is waiting.
				if (TouchCount == 0) {
					PenAnim[0].SetTrigger(BleepTriggerX);
				}
			} else if (BeatPattern[0][BeatNum] == 1 && MainScript.Rhythm == 2) {
				if (MainScript.Tutorial == 0) {
					BeatCount = BeatCount + 1;
					if (BeatCount > CurrentLength - 1) {
						BeatCount = 0;	
					}
					
					if (MainScript.Tutorial == 0 && MainScript.PenguinType == 0) {
						CanvasUI[3].alpha = 0;
					}
					
					// The handover slot depends on pattern length. For length 8 entered at
					// BeatCount 0, the countdown covers slots 0..3, so PrevFloat is slot 3 and the
					// first step is slot 4. Entered at BeatCount 4, the countdown covers slots
					// 4..7 and the first step is slot 0.
					if (CurrentLength == 4 && BeatCount == 0) {
						FirstFloat = CustomPattern[CurrentLength][0] * (15/MainScript.TrackTempo);
						PrevFloat = CustomPattern[CurrentLength][CurrentLength - 1] * (15/MainScript.TrackTempo);
						MainScript.Rhythm = 3;
						Colorize();
						SkyRender[3].color = myColor;
						RSCount = 5;
						UpdateUI();
						SkyRender[3].sprite = CircleSprite[RSCount];
						BackAnim[5].SetTrigger("RSBeat");
					} else if (CurrentLength == 6 && BeatCount == 2) {
						FirstFloat = CustomPattern[CurrentLength][0] * (15/MainScript.TrackTempo);
						PrevFloat = CustomPattern[CurrentLength][CurrentLength - 1] * (15/MainScript.TrackTempo);
						MainScript.Rhythm = 3;
						Colorize();
						SkyRender[3].color = myColor;
						RSCount = 5;
						UpdateUI();
						SkyRender[3].sprite = CircleSprite[RSCount];
						BackAnim[5].SetTrigger("RSBeat");
					} else if (CurrentLength == 8 && BeatCount == 0) {
						FirstFloat = CustomPattern[CurrentLength][CurrentLength/2] * (15/MainScript.TrackTempo);
						PrevFloat = CustomPattern[CurrentLength][CurrentLength/2 - 1] * (15/MainScript.TrackTempo);
						MainScript.Rhythm = 3;
						Colorize();
						SkyRender[3].color = myColor;
						RSCount = 5;
						UpdateUI();
						SkyRender[3].sprite = CircleSprite[RSCount];
						BackAnim[5].SetTrigger("RSBeat");
					} else if (CurrentLength == 8 && BeatCount == (CurrentLength/2)) {
						FirstFloat = CustomPattern[CurrentLength][0] * (15/MainScript.TrackTempo);
						PrevFloat = CustomPattern[CurrentLength][CurrentLength - 1] * (15/MainScript.TrackTempo);
						MainScript.Rhythm = 3;
						Colorize();
						SkyRender[3].color = myColor;
						RSCount = 5;
						UpdateUI();
						SkyRender[3].sprite = CircleSprite[RSCount];
						BackAnim[5].SetTrigger("RSBeat");
					} else if (CurrentLength == 9 && BeatCount == 5) {
						FirstFloat = CustomPattern[CurrentLength][0] * (15/MainScript.TrackTempo);
						PrevFloat = CustomPattern[CurrentLength][CurrentLength - 1] * (15/MainScript.TrackTempo);
						MainScript.Rhythm = 3;
						Colorize();
						SkyRender[3].color = myColor;
						RSCount = 5;
						UpdateUI();
						SkyRender[3].sprite = CircleSprite[RSCount];
						BackAnim[5].SetTrigger("RSBeat");
					}
					
					for (int i = 1; i <= 2; i++) {
						PenAnim[i].SetTrigger(BlopTriggerX);
					}
					
					
					
					if (SampleCount == (CurrentLength * 2) - 1) {
						if (TouchCount == 0 && !FirstTouch) {
							PenAnim[0].SetTrigger(BleepTriggerX);
						}
					}
					
				}
			} else if (BeatPattern[0][BeatNum] == 1 && MainScript.Rhythm == 3) {
				if (MainScript.Tutorial == 0) {
					
					BeatCount = BeatCount + 1;
					if (BeatCount > CurrentLength - 1) {
						BeatCount = 0;	
					}
					
					for (int i = 1; i <= 2; i++) {
						PenAnim[i].SetTrigger(BlopTriggerX);
					}
					
					// Counts the circle down 4, 3, 2, 1 over four slots; at 1 the next slot is the
					// first step.
					RSCount--;
					UpdateUI();
					SkyRender[3].sprite = CircleSprite[RSCount];
					BackAnim[5].SetTrigger("RSBeat");
					if (RSCount == 1) {
						MainScript.Rhythm = 4;
					}
					
					if (SampleCount == (CurrentLength * 2) - 1) {
						if (TouchCount == 0 && !FirstTouch) {
							PenAnim[0].SetTrigger(BleepTriggerX);
						}
					}

				}
			} else if (BeatPattern[0][BeatNum] == 1 && MainScript.Rhythm == 4) {
				if (MainScript.Tutorial == 0) {
					StepCount++;
					
					// If fewer steps have scored than slots have passed, a miss becomes pending
					// and ends the game unless a tap clears it in time.
					if (MainScript.PartialScore < StepCount) {
						FallIntScript = 1;
					}
					
					if (RSCount == 1) {
						RSCount = 0;
					}
					
					if (SampleCount == (CurrentLength * 2) - 1) {
						if (TouchCount == 0 && !FirstTouch) {
							PenAnim[0].SetTrigger(BleepTriggerX);
						}
					}
					
					SkyRender[3].color = new Color(0, 0, 0, 0);
					BackAnim[5].SetTrigger("RSIdle");
					
					MainScript.Rhythm = 5;
				}
			} else if (BeatPattern[0][BeatNum] == 1 && MainScript.Rhythm == 5 && MainScript.Tutorial == 0) {
				if (WalkIntScript == 0) {
					WalkIntScript++;
				} else {
					WalkIntScript = 0;
				}
				StepCount++;
				if (MainScript.PartialScore < StepCount && MainScript.Tutorial == 0) {
					FallIntScript = 1;
				}
				// Sixteen slots make a round. The beat handler stops here and waits for the clear
				// or game-over path.
				if (StepCount == 16) {
					AnimHalt = true;
					StepCount = 0;
				}
			}
		}
		
		if (TouchCount == 1 && Halt == 0){
			// Any processed tap clears a pending miss before it is judged.
			if (FallIntScript == 1) {
				FallIntScript = 0;
			}
			
			
			// A tap during the demonstration skips straight to the countdown state.
			if (MainScript.Rhythm == 1) {
				PenAnim[0].ResetTrigger(BleepTriggerX);
				PenAnim[0].ResetTrigger(BlopTriggerX);
				PenAnim[0].SetTrigger(BlopTriggerX);
				MainScript.Rhythm = 2;
				FirstTouch = true;
				if (MainScript.Tutorial == 0 && MainScript.PenguinType == 0) {
					CanvasUI[3].alpha = 0;
				}
				
				if (MainScript.Tutorial > 0) {
					if (MainScript.Tutorial < 8 || MainScript.Tutorial > 100) {
						// Each sample is the tap's Beats[1] time shifted by 0.3 s. BeatFloat 0.5
						// gives 0.2, while BeatFloat 0.05 (where subtracting would reach -0.2)
						// gives 0.35.
						if (BeatFloat - 0.3f <= -0.2f) {
							BeatSample[SampleCount] = BeatFloat + 0.3f;
						} else {
							BeatSample[SampleCount] = BeatFloat - 0.3f;
						}
						SampleCount++;
					}
					TextUI[3].text = LangP.getString("Tutorial2B");
					UIObject[4].GetComponent<Text>().text = string.Empty;
					// The tutorial countdown is driven by taps. Eight more taps take it from 9 to
					// 1, switching to Rhythm 3 at 5 and Rhythm 4 at 1.
					RSCount = 9;
				}
				
			} else if (MainScript.Rhythm == 2 || MainScript.Rhythm == 3) {
				PenAnim[0].SetTrigger(BlopTriggerX);
				if (MainScript.Tutorial > 0) {
					if (MainScript.Tutorial < 8 || MainScript.Tutorial > 100) {
						if (BeatFloat - 0.3f <= -0.2f) {
							BeatSample[SampleCount] = BeatFloat + 0.3f;
						} else {
							BeatSample[SampleCount] = BeatFloat - 0.3f;
						}
						SampleCount++;
					}
					RSCount--;
					if (RSCount == 5) {
						MainScript.Rhythm = 3;
						
						SkyRender[3].color = myColor;
						Colorize();
						SkyRender[3].sprite = CircleSprite[RSCount];
						BackAnim[5].ResetTrigger("RSBeat");
						BackAnim[5].SetTrigger("RSBeat");
					} else if (RSCount < 5 && RSCount > 0) {
						SkyRender[3].sprite = CircleSprite[RSCount];
						BackAnim[5].ResetTrigger("RSBeat");
						BackAnim[5].SetTrigger("RSBeat");
					}
					
					if (RSCount == 1) {
						MainScript.Rhythm = 4;
					}
				}
			} else if (MainScript.PartialScore == 0) {
				bool RHit = false;
				if (MainScript.Tutorial == 0) {
					// A tap from -0.1 to +0.15 s around the last countdown slot is absorbed with a
					// pulse, and nothing is judged.
					if (BeatFloat >= PrevFloat - 0.1f && BeatFloat <= PrevFloat + 0.15f) {
						
						PenAnim[0].SetTrigger(BlopTriggerX);
					} else {
						
						// Hit window runs from LimitFloat early to 0.11 s late. A hit advances
						// BeatCount to the next slot and leaves 15 steps in the round.
						if (BeatFloat >= FirstFloat - LimitFloat && BeatFloat <= FirstFloat + 0.11f) {
							RHit = true;
							BeatCount++;
							RSCount = 15;
						}
						if (MainScript.PenguinType == 5) {
							PenAnim[0].SetInteger(AnimIntX, 2);
						} else {
							PenAnim[0].SetInteger(AnimIntX, 1);
						}
						if (SampleCount == (CurrentLength * 2) - 1) {
							PenAnim[0].SetTrigger(AutoTriggerX);
						} else {
							PenAnim[0].SetTrigger(WalkTriggerX);
						}
						

						if (RHit) {
							Colorize();
							BackAnim[3].SetTrigger(NoteTriggerX);
							SkyRender[2].color = myColor;
							MainScript.PartialScore++;
							MainScript.Score++;
							UpdateUI();
							for (int i = 1; i <= 2; i++) {
								if (MainScript.PenguinType == 5) {
									PenAnim[i].SetInteger(AnimIntX, 2);
								} else {
									PenAnim[i].SetInteger(AnimIntX, 1);
								}
								PenAnim[i].SetTrigger(WalkTriggerX);
							}
							MoveBackground();
						} else if (BeatFloat < FirstFloat - LimitFloat) {
							FallIntScript = 3;
							Halt = 1;
							GameOver();
						} else if (BeatFloat > FirstFloat + 0.1f) {
							if (BeatFloat - FirstFloat > 2) {
								FallIntScript = 3;
								Halt = 1;
								GameOver();
							} else {
								FallIntScript = 1;
								Halt = 1;
								GameOver();
							}
						}
					}
				} else {
					// In calibration this tap is the tenth sample. With 1 + 8 from the countdown
					// and 8 more later steps, a pass yields the 18 samples TutorialDelay averages.
					if (MainScript.Tutorial < 8 || MainScript.Tutorial > 100) {
						if (BeatFloat - 0.3f <= -0.2f) {
							BeatSample[SampleCount] = BeatFloat + 0.3f;
						} else {
							BeatSample[SampleCount] = BeatFloat - 0.3f;
						}
						SampleCount++;
					}
					BackAnim[5].SetTrigger("RSIdle");
					
					Colorize();
					BackAnim[3].SetTrigger(NoteTriggerX);
					SkyRender[2].color = myColor;
					MainScript.Tutorial++;
					MainScript.PartialScore++;
					RSCount = 8;
					
					PenAnim[0].SetInteger(AnimIntX, 1);
					PenAnim[0].SetTrigger(WalkTriggerX);
					MoveBackground();
				}
			} else {
				
				if (BeatCount > CurrentLength - 1) {
					BeatCount = 0;
				}
				// Expected time of the next step: its slot number times the slot length of
				// 15/TrackTempo seconds.
				float SlotTime = CustomPattern[CurrentLength][BeatCount]*(15/MainScript.TrackTempo);

				if (PenAnim[0].GetInteger(StepIntX) == 0) {
					PenAnim[0].SetInteger(StepIntX, 1);
				} else {
					PenAnim[0].SetInteger(StepIntX, 0);
				}
				if (MainScript.Tutorial == 0) {
					
					// Later steps use the window SlotTime - LimitFloat to SlotTime + 0.1 s around
					// the current pattern slot.
					if (BeatFloat < SlotTime - LimitFloat) {
						FallIntScript = 3;
						Halt = 1;
						GameOver();
					} else if (BeatFloat > SlotTime + 0.1f) {
						if (BeatFloat - SlotTime > 2) {
							FallIntScript = 3;
							Halt = 1;
							GameOver();
						} else {
							FallIntScript = 1;
							Halt = 1;
							GameOver();
						}
					} else {
						for (int i = 1; i <= 2; i++) {
							if (PenAnim[i].GetInteger(StepIntX) == 0) {
								PenAnim[i].SetInteger(StepIntX, 1);
							} else {
								PenAnim[i].SetInteger(StepIntX, 0);
							}
						}
						
						MoveBackground();
						RSCount--;
						MainScript.Score++;
						MainScript.PartialScore++;
						UpdateUI();
						
						// Music fades out from 13 steps left, returning at 8 when CameraSwitch is
						// 1 or at 4 when it is 2.
						if (RSCount == 13 && CameraSwitch > 0) {
							CameraBool = true;
						}
						
						if (RSCount == 8 && CameraSwitch == 1) {
							CameraBool = false;
							CameraSwitch = 0;
						}

						if (RSCount == 4 && CameraSwitch == 2) {
							CameraBool = false;
							CameraSwitch = 0;
						}
						
						Colorize();
						// The sixteenth scored step clears the round, which starts the ClearStop
						// sequence below.
						if (RSCount == 0) {
							ClearStop = 1;
							
							BackAnim[3].SetTrigger(OKTriggerX);
							SkyRender[2].color = myColor;
						} else {
							BackAnim[3].SetTrigger(NoteTriggerX);
							SkyRender[2].color = myColor;
						}
						
						BeatCount++;
					}
				} else {
					// Tutorial steps are not timed; each tap counts and samples until RSCount
					// reaches 0.
					if (MainScript.Tutorial < 8 || MainScript.Tutorial > 100) {
						if (BeatFloat - 0.3f <= -0.2f) {
							BeatSample[SampleCount] = BeatFloat + 0.3f;
						} else {
							BeatSample[SampleCount] = BeatFloat - 0.3f;
						}
						SampleCount++;
					}
					MainScript.PartialScore++;
					BeatCount++;
					RSCount--;
					Colorize();
					if (RSCount == 0) {
						ClearStop = 1;
						
						BackAnim[3].SetTrigger(OKTriggerX);
						SkyRender[2].color = myColor;
					} else {
						BackAnim[3].SetTrigger(NoteTriggerX);
						SkyRender[2].color = myColor;
					}
					MoveBackground();
				}
			}

			// In normal play, any processed tap resets the demonstration counter, so the automatic
			// pulse at CurrentLength * 2 - 1 only follows untouched slots.
			if (MainScript.Tutorial == 0) {
				SampleCount = 0;
			}
			TouchCount = 0;
		} else if (TouchCount == 1 && Halt == 1){
			if (MainScript.PartialScore == 0) {
				if (MainScript.PenguinType == 5) {
					PenAnim[0].SetInteger(AnimIntX, 2);
				} else {
					PenAnim[0].SetInteger(AnimIntX, 1);
				}
				PenAnim[0].SetTrigger(WalkTriggerX);
			} else {
				if (PenAnim[0].GetInteger(StepIntX) == 0) {
					PenAnim[0].SetInteger(StepIntX, 1);
				} else {
					PenAnim[0].SetInteger(StepIntX, 0);
				}
			}
			Halt = 2;
			TouchCount = 0;
		}
		
		// FallIntScript 1 here means an expected step had no tap; once Beats[1] passes 0.1 s after
		// that slot, or sits more than 2 s before it, the game ends. A tap taken while Halt is 0
		// clears it first.
		if (FallIntScript == 1 && Halt == 0) {
			// BeatCount can reach CurrentLength after the last slot is scored, so it wraps before
			// indexing.
			if (BeatCount > CurrentLength - 1) {
				BeatCount = 0;
			}
			float SlotTime = CustomPattern[CurrentLength][BeatCount]*(15/MainScript.TrackTempo);
			if (Beats[1].time >= SlotTime + 0.1f || Beats[1].time < SlotTime - 2f) {
				GameOver();
				Halt = 1;
			}
		}
		
		// Runs once on the frame after a clear. It blocks input, advances tutorial stages 3, 6, 9
		// and 103 with their coroutine, plays the clear sound, and starts the slower fade.
		if (ClearStop == 1) {
			BeatCount = 0;
			Halt = 2;
			TouchCount = 0;
			
			if (MainScript.Tutorial == 3 || MainScript.Tutorial == 6 || MainScript.Tutorial == 9 || MainScript.Tutorial == 103) {
				AnimHalt = true;
				MainScript.Tutorial++;
				StartCoroutine(TutorialDelay());
			}
			
		
			Beats[4].clip = StepTrack[3];
			Beats[4].PlayDelayed(0);
			ClearStop = 2;
		}
	}
	
	/// <summary>
	/// Builds the next round's merged pattern and mask from MainScript.PatternType, loads the
	/// matching clips, and resets the tempo. In normal play it then calls StartScript.Startup.
	/// </summary>
	public void BeatsFade () {
		
		// Clears the 28-slot start offset that pattern 24 gave the tracks.
		if (CurrentPattern[0] == 24) {
			Beats[1].timeSamples = 0;
			Beats[2].timeSamples = 0;
			Beats[3].timeSamples = 0;
		}
		
		for (int i = 0; i <= 31; i++) {
			BeatPattern[0][i] = 0;
		}
		
		if (MainScript.PatternType[0] == 24) {
			CurrentLength = 9;
		} else {
			// Mixed lengths work as well: pattern 17 (4 entries) with pattern 2 (8 entries) gives
			// 2 + 4 = 6 slots, merged as {2, 7, 18, 20, 26, 28}.
			CurrentLength = BeatPattern[MainScript.PatternType[0]].Length/2 + BeatPattern[MainScript.PatternType[1]].Length/2;
		}
		
		for (int i = 0; i <= CustomPattern[CurrentLength].Length - 1; i++) {
			CustomPattern[CurrentLength][i] = 0;
		}
		
		if (MainScript.PatternType[0] == 24) {
			for (int i = 0; i <= CustomPattern[CurrentLength].Length - 1; i++) {
				CustomPattern[CurrentLength][i] = BeatPattern[MainScript.PatternType[0]][i];
			}
		} else {
			for (int i = 0; i <= CustomPattern[CurrentLength].Length - 1; i++) {
				if (i < BeatPattern[MainScript.PatternType[0]].Length/2) {
					CustomPattern[CurrentLength][i] = BeatPattern[MainScript.PatternType[0]][i];
				} else {
					CustomPattern[CurrentLength][i] = BeatPattern[MainScript.PatternType[1]][i + BeatPattern[MainScript.PatternType[1]].Length/2 - BeatPattern[MainScript.PatternType[0]].Length/2];
				}
			}
		}
		
		foreach (int i in CustomPattern[CurrentLength]) {
			BeatPattern[0][i] = 1;
		}
		
		MainScript.Tempo = 100 + MainScript.TempoUp;
		
		if (MainScript.Round >= 20 && MainScript.Round%2 == 0) {
			Beats[1].clip = StepTrack[0];
			Beats[2].clip = InitTrackB[MainScript.PatternType[0]];
			Beats[3].clip = InitTrackB[MainScript.PatternType[1]];
		} else {
			Beats[1].clip = StepTrack[0];
			Beats[2].clip = InitTrackB[MainScript.PatternType[0]];
			Beats[3].clip = InitTrackB[MainScript.PatternType[1]];
		}
		
		// Pattern 24 holds all nine slots in one pattern, so its second track comes from
		// InitTrackB[0].
		if (MainScript.PatternType[0] == 24) {
			Beats[3].clip = InitTrackB[0];
		}
		
		CurrentPattern[0] = MainScript.PatternType[0];
		CurrentPattern[1] = MainScript.PatternType[1];
		
		if (MainScript.Tutorial == 0) {
			BackAnim[5].SetTrigger("RSIdle");
			StartScript.Startup();
		}
	}

	/// <summary>
	/// Plays each tutorial stage's timed messages, then sets MainScript.Tutorial to the stage that
	/// the beat and tap handlers expect next.
	/// </summary>
	private IEnumerator TutorialDelay() {
		
		if (MainScript.Tutorial == 1) {
			yield return new WaitForSeconds(1.5f);
			TextUI[3].text = LangP.getString("Tutorial1A");
			yield return new WaitForSeconds(3f);
			TextUI[3].text = LangP.getString("Tutorial1B");
			yield return new WaitForSeconds(3f);
			TextUI[3].text = LangP.getString("Tutorial1C");
			MainScript.Tutorial = 2;
		} else if (MainScript.Tutorial == 4) {
			//To Part 2
			TextUI[3].text = LangP.getString("Tutorial2C");
			yield return new WaitForSeconds(3f);
			BeatRef = 20;
			PenAnim[0].SetTrigger(Default2X);
			PenAnim[0].SetInteger(StepIntX, 0);
			TextUI[3].text = LangP.getString("Tutorial3A");
			yield return new WaitForSeconds(3f);
			TextUI[3].text = LangP.getString("Tutorial3B");
			StartScript.Startup();
			MainScript.Tutorial = 5;
		} else if (MainScript.Tutorial == 7) {
			//To Part 3
			for (int i = 0; i <= BeatSample.Length - 1; i++) {
				// The loop runs over all 36 entries, on top of MyOffset[0]'s current value, and
				// the total is then divided by 36. The result is used for both speaker types.
				MainScript.MyOffset[0] = MainScript.MyOffset[0] + BeatSample[i];
			}
			MainScript.MyOffset[0] = MainScript.MyOffset[0]/BeatSample.Length;
			// Any average outside 0..1 s is replaced by 0.
			if (MainScript.MyOffset[0] < 0 || MainScript.MyOffset[0] > 1) {
				MainScript.MyOffset[0] = 0;
			}
			MainScript.MyOffset[1] = MainScript.MyOffset[0];
			TextUI[3].text = LangP.getString("Tutorial2C");
			yield return new WaitForSeconds(3f);
			BeatRef = 20;
			PenAnim[0].SetTrigger(Default2X);
			PenAnim[0].SetInteger(StepIntX, 0);
			TextUI[3].text = LangP.getString("Tutorial4A");
			yield return new WaitForSeconds(3f);
			TextUI[3].text = LangP.getString("Tutorial4B");
			StartScript.Startup();
			MainScript.Tutorial = 8;
		} else if (MainScript.Tutorial == 10) {
			//To Part 4
			TextUI[3].text = LangP.getString("Tutorial5A");
			yield return new WaitForSeconds(3f);
			PenAnim[0].SetTrigger(Default2X);
			PenAnim[0].SetInteger(StepIntX, 0);
			TextUI[3].text = LangP.getString("Tutorial5B");
			yield return new WaitForSeconds(3f);
			TextUI[3].text = LangP.getString("Tutorial5C");
			UIScriptB.SaveSettingData();
			yield return new WaitForSeconds(4f);
			MainScript.Room = 2;
			SceneManager.LoadScene("Toy Room");
		} else if (MainScript.Tutorial == 101) {
			//First Time Calibration
			yield return new WaitForSeconds(1f);
			TextUI[3].text = LangP.getString("CalibrationA");
			yield return new WaitForSeconds(3f);
			TextUI[3].text = LangP.getString("CalibrationB");
			MainScript.Tutorial = 102;
		} else if (MainScript.Tutorial == 104) {
			//End Calibration
			float OffsetStdDev = 0;
			
			// The mean of the first 18 samples becomes this speaker type's offset.
			for (int i = 0; i <= 17; i++) {
				MainScript.MyOffset[MainScript.SpeakerType] = MainScript.MyOffset[MainScript.SpeakerType] + BeatSample[i];
			}
			MainScript.MyOffset[MainScript.SpeakerType] = MainScript.MyOffset[MainScript.SpeakerType]/18;
			
			for (int i = 0; i <= 17; i++) {
				OffsetStdDev = OffsetStdDev + (BeatSample[i] - MainScript.MyOffset[MainScript.SpeakerType])*(BeatSample[i] - MainScript.MyOffset[MainScript.SpeakerType]);
			}
			
			// Population standard deviation over the same 18 samples. At 0.125 s or more the taps
			// are too scattered, and the saved offset is restored. For example, 18 samples of 0.2
			// give a spread of 0 and keep 0.2.
			OffsetStdDev = (float)System.Math.Sqrt(OffsetStdDev/18);
			
			if (OffsetStdDev >= 0.125f) {
				MainScript.MyOffset[MainScript.SpeakerType] = OldOffset;
			}
			
			if (MainScript.MyOffset[MainScript.SpeakerType] < 0 || MainScript.MyOffset[MainScript.SpeakerType] > 1) {
				MainScript.MyOffset[MainScript.SpeakerType] = 0;
			}
			
			
			TextUI[3].text = LangP.getString("CalibrationD");
			yield return new WaitForSeconds(3f);
			PenAnim[0].SetTrigger(Default2X);
			PenAnim[0].SetInteger(StepIntX, 0);
			TextUI[3].text = LangP.getString("CalibrationE");
			yield return new WaitForSeconds(3f);
			UIScriptB.SaveSettingData();
			MainScript.Room = 2;
			SceneManager.LoadScene("Toy Room");
		}
	}
	
	public void GameOverDelayed () {

		// An ad is considered on every third game over. The counter resets whenever one is ready,
		// but an ad only shows when MainScript.PenguinBought is 0.
		if (UIScript.AdCount >= 3 && Advertisement.IsReady()) {
			UIScript.AdCount = 0;
			if (MainScript.PenguinBought == 0) {
				ShowAd();
			}
		}
		
		Beats[2].Stop();
		Beats[3].Stop();
		
		CanvasUI[0].alpha = 0;
		CanvasUI[0].blocksRaycasts = false;
		
		CanvasUI[1].alpha = 0;
		CanvasUI[1].blocksRaycasts = false;
		
		Misc[0].SetActive(false);
		
		UIObject[0].SetActive(true);

		// Thresholds equal 3, 6 and 10 full rounds of 16 scored steps. Below 48, the sprite is
		// left unchanged.
		if (MainScript.Score >= 160) {
			UIObject[4].GetComponent<Image>().sprite = Medal[2];
		} else if (MainScript.Score >= 96) {
			UIObject[4].GetComponent<Image>().sprite = Medal[1];
		} else if (MainScript.Score >= 48) {
			UIObject[4].GetComponent<Image>().sprite = Medal[0];
		}

		TextUI[4].text = string.Empty + MainScript.Score;
		TextUI[5].text = string.Empty + MainScript.HighScore;
		UIScriptB.SaveSettingData();
	}

	public void ShowAd() {
		if (Advertisement.IsReady()) {
			// AdLock stays on until the result callback runs.
			UIScript.AdLock = true;
			var options = new ShowOptions { resultCallback = HandleShowResult };
			Advertisement.Show(options);
		}
	}
	
	/// <summary>
	/// Releases AdLock whether the ad finished, was skipped or failed.
	/// </summary>
	void HandleShowResult(ShowResult result) {

		switch (result) {
		case ShowResult.Finished:
			UIScript.AdLock = false;
			break;
		case ShowResult.Skipped:
			UIScript.AdLock = false;
			break;
		case ShowResult.Failed:
			UIScript.AdLock = false;
			break;
		}
	}

	/// <summary>
	/// Shifts the background left 0.06 units per step. After 256 steps (15.36 units) it snaps back
	/// to the origin.
	/// </summary>
	public void MoveBackground () {
		
		BackMoveCount++;
		
		BackParent.transform.localPosition = new Vector3(-0.06f*BackMoveCount, 0, 0);
		
		BackAnim[1].SetTrigger("MoveTrigger2");
		
		if (BackMoveCount >= 256) {
			BackMoveCount = 0;
			BackParent.transform.localPosition = new Vector3(0, 0, 0);
		}
	}

	/// <summary>
	/// On resume mid-pattern in normal play, it forces the same resync as the drift check, because
	/// playback and the beat count cannot be assumed to still agree.
	/// </summary>
	void OnApplicationPause (bool ispaused) {
		if (!ispaused) {
			if (BeatNum >= 2 && BeatNum <= 29 && MainScript.Rhythm >= 1 && MainScript.Rhythm <= 3 && MainScript.Tutorial == 0) {
				
				TextUI[2].color = BGTextColor[MainScript.PenguinType];
				
				BeatRef = 12;
				BeatCount = 0;
				SampleCount = 0;
				
				MainScript.Rhythm = 0;
				BackAnim[5].SetTrigger("RSIdle");
				
				if (!SyncBool) {
					for (int i = 0; i <= 2; i++) {
						PenAnim[i].SetTrigger(Default2X);
						PenAnim[i].SetInteger(StepIntX, 0);
					}
					SyncBool = true;
				}
				
				TextUI[2].text = "Syncing...";
				Beats[0].Stop();
				Beats[2].Stop();
				Beats[3].Stop();
				Halt = 2;
			}
		}
	}
}
