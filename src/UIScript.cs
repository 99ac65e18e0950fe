/*
 * Drives the menus, toy album, results panel and save file for every scene, picking its setup from
 * the static MainScript.Room value (0 start scene, 1 Tutorial Room, 2 Toy Room, 3 Main Room).
 * Awake paints the sky, mountains and penguins from the per-type color tables, and Start then
 * shows the room's first canvas. UI buttons reach ButtonAction with integer codes. AlbumArrange
 * redraws the album and sets MainScript.PenguinType, or 99 when the shown toy is not owned.
 * SaveSettingData and LoadSettingData mirror MainScript statics to a binary file, while the ad and
 * share callbacks set AdLock and ShareBool, which other handlers check before acting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.Advertisements;
using Facebook.Unity;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;
using UnityEngine.Purchasing;

public class UIScript : MonoBehaviour {
	/// <summary>
	/// Shared string lookup for all rooms; it is rebuilt in the start scene and by ChangeLanguage,
	/// so ChangeText in later rooms relies on it already existing.
	/// </summary>
	public static Lang LangP;

	private const string TWITTER_ADDRESS = "http://twitter.com/intent/tweet";
	private const string TWEET_LANGUAGE = "en";

	private const string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";
	private const string FACEBOOK_URL = "http://www.facebook.com/dialog/feed";

	public GameObject[] UIObject;
	public CanvasGroup[] UICanvas;

	public GameObject[] PenObject;
	public GameObject[] BuyButton;
	public GameObject Toy;
	private GameObject PenguinToy;
	public Animator[] AccAnim;

	public GameObject PenguinEgg;
	public GameObject[] PenRow;

	public Sprite[] Accesory;
	public Sprite[] Medal;
	public Sprite[] SpeakerSprite;
	public Sprite[] UIIcon;

	/// <summary>
	/// Album position, kept in 0..6 by AlbumArrange; being static, it survives scene loads within
	/// one run.
	/// </summary>
	public static int ToyCount;
	/// <summary>
	/// Static, so only the first AlbumArrange of the whole run selects the shown toy regardless of
	/// ownership.
	/// </summary>
	public static bool FirstArrange;
	private int ClickCount;
	private bool ShareBool;

	/// <summary>
	/// Both are drawn at random in the start scene: Range(0, 3) gives 0..2 and Range(0, 2) gives 0
	/// or 1, because the integer upper bound is exclusive.
	/// </summary>
	public static int AdCount;
	/// <summary>
	/// True while a rewarded ad is on screen; ButtonAction(19) and TweetCall do nothing until
	/// HandleShowResult clears it.
	/// </summary>
	public static bool AdLock;
	public static int CoinToss;

	public Text[] TextUI;
	public AudioSource UIBeats;
	public AudioClip[] UIAudio;

	public SpriteRenderer[] SkyRender;
	/// <summary>
	/// Rows are penguin types 0..6 and columns are the three penguins PenObject[0..2], so [2,1]
	/// tints the middle penguin of type 2.
	/// </summary>
	private Color32[,] PenguinColor = new Color32[7,3];
	private Color32[,] AccesoryColor = new Color32[7,3];
	/// <summary>
	/// Per type and per penguin, an index into PenguinMats; type 4 uses material 5 for all three.
	/// </summary>
	private int[][] PenguinIndex = new int[7][];
	/// <summary>
	/// Per type: column 0 tints the sky renderers, column 1 the camera background and mountains,
	/// column 2 the TextUI[1] text.
	/// </summary>
	private Color32[,] BGColor = new Color32[7,4];
	public Image[] UIImage = new Image[7];
	public static Color32 SkyColor;
	private Color32 EmptyColor = new Color32 (0, 0, 0, 0);
	public Sprite[] SkySprite = new Sprite[4];
	/// <summary>
	/// Maps each penguin type to a SkySprite index, so types 2, 5 and 6 share sky sprite 2.
	/// </summary>
	private int[] BGSky = {0,1,2,3,0,2,2};

	public SpriteRenderer[] Mountain;
	public Material[] MountainMats = new Material[6];
	public Material[] PenguinMats = new Material[7];
	public Material[] AccesoryMats = new Material[3];

	private bool ChangeBGLock;
	private int LRLock;

	private AsyncOperation loadLevel;

	/// <summary>
	/// Runs before Start, so the scene is themed for the current penguin type before any canvas
	/// appears.
	/// </summary>
	void Awake () {
		Application.targetFrameRate = 60;

		PenguinColor [0,0] = new Color32 (255, 255, 255, 255);
		PenguinColor [0,1] = new Color32 (255, 255, 255, 255);
		PenguinColor [0,2] = new Color32 (255, 255, 255, 255);

		PenguinColor [1,0] = new Color32 (252, 255, 41, 255);
		PenguinColor [1,1] = new Color32 (41, 202, 255, 255);
		PenguinColor [1,2] = new Color32 (255, 41, 41, 255);

		PenguinColor [2,0] = new Color32 (10, 195, 38, 255);
		PenguinColor [2,1] = new Color32 (148, 159, 79, 255);
		PenguinColor [2,2] = new Color32 (204, 212, 72, 255);

		PenguinColor [3,0] = new Color32 (253, 255, 133, 255);
		PenguinColor [3,1] = new Color32 (255, 255, 255, 255);
		PenguinColor [3,2] = new Color32 (198, 201, 109, 255);

		PenguinColor [4,0] = new Color32 (178,118,137, 255);
		PenguinColor [4,1] = new Color32 (127, 148, 111, 255);
		PenguinColor [4,2] = new Color32 (109, 115, 188, 255);

		PenguinColor [5,0] = new Color32 (223,184,174, 255);
		PenguinColor [5,1] = new Color32 (255, 202, 62, 255);
		PenguinColor [5,2] = new Color32 (242, 71, 96, 255);

		PenguinColor [6,0] = new Color32 (241,255,0, 255);
		PenguinColor [6,1] = new Color32 (241,255,0, 255);
		PenguinColor [6,2] = new Color32 (241,255,0, 255);

		PenguinIndex [0] = new int[3] {0,0,0 };
		PenguinIndex [1] = new int[3] {2,2,2 };
		PenguinIndex [2] = new int[3] {2,2,2 };
		PenguinIndex [3] = new int[3] {2,2,2 };
		PenguinIndex [4] = new int[3] {5,5,5 };
		PenguinIndex [5] = new int[3] {4,4,4 };
		PenguinIndex [6] = new int[3] {4,4,4 };

		AccesoryColor [0,0] = new Color32 (0, 0, 0, 0);
		AccesoryColor [0,1] = new Color32 (0, 0, 0, 0);
		AccesoryColor [0,2] = new Color32 (0, 0, 0, 0);

		AccesoryColor [1,0] = new Color32 (255, 255, 159, 255);
		AccesoryColor [1,1] = new Color32 (148, 222, 233, 255);
		AccesoryColor [1,2] = new Color32 (246, 147, 134, 255);

		AccesoryColor [2,0] = new Color32 (255, 255, 255, 255);
		AccesoryColor [2,1] = new Color32 (255, 255, 255, 255);
		AccesoryColor [2,2] = new Color32 (255, 255, 255, 255);

		AccesoryColor [3,0] = new Color32 (245, 246, 177, 255);
		AccesoryColor [3,1] = new Color32 (255, 255, 255, 255);
		AccesoryColor [3,2] = new Color32 (219, 220, 165, 255);

		AccesoryColor [4,0] = new Color32 (184, 184, 184, 255);
		AccesoryColor [4,1] = new Color32 (133, 173, 120, 255);
		AccesoryColor [4,2] = new Color32 (113,142,176, 255);

		AccesoryColor [5,1] = new Color32 (201, 160, 68, 255);
		AccesoryColor [5,0] = new Color32 (255, 118, 118, 255);
		AccesoryColor [5,2] = new Color32 (236,80,103, 255);


		AccesoryColor [6,0] = new Color32 (255, 255, 255, 255);
		AccesoryColor [6,1] = new Color32 (255, 255, 255, 255);
		AccesoryColor [6,2] = new Color32 (255, 255, 255, 255);

		BGColor [0,0] = new Color32 (255,255,255,255);
		BGColor [0,1] = new Color32 (255,255,255,255);
		BGColor [0,2] = new Color32 (0,0,0,255);

		BGColor [1,0] = new Color32 (255,255,255,255);
		BGColor [1,1] = new Color32 (26,34,48,255);
		BGColor [1,2] = new Color32 (255,255,255,255);

		BGColor [2,0] = new Color32 (223,251,212,255);
		BGColor [2,1] = new Color32 (138,218,136 , 255);
		BGColor [2,2] = new Color32 (0,0,0,255);

		BGColor [3,0] = new Color32 (255,129,129 , 255);
		BGColor [3,1] = new Color32 (188,56,56,255);
		BGColor [3,2] = new Color32 (0,0,0,255);

		BGColor [4,0] = new Color32 (178,174,116 , 255);
		BGColor [4,1] = new Color32 (74,74,74, 255);
		BGColor [4,2] = new Color32 (0,0,0,255);

		BGColor [5,0] = new Color32 (255, 204, 204 , 255);
		BGColor [5,1] = new Color32 (255,124,124 , 255);
		BGColor [5,2] = new Color32 (0,0,0,255);

		BGColor [6,0] = new Color32 (255, 248, 96 , 255);
		BGColor [6,1] = new Color32 (244,255,82 , 255);
		BGColor [6,2] = new Color32 (0,0,0,255);

		// In the start scene the save is loaded first, so the saved PenguinType picks the theme
		// drawn next.
		if (MainScript.Room == 0) {
			LoadSettingData();

			SkyColor = BGColor [MainScript.PenguinType, 0];
			for (int i = 0; i <= 4; i++) {
				SkyRender [i].color = SkyColor;
				SkyRender [i].sprite = SkySprite [BGSky [MainScript.PenguinType]];
			}
			Camera.main.backgroundColor = BGColor [MainScript.PenguinType, 1];
			for (int i = 0; i <= 2; i++) {
				Mountain [i].color = BGColor [MainScript.PenguinType, 1];
			}
		}

		if (MainScript.Room == 2) {
			// On returning after at least one round, canvas 5 starts hidden and click-through.
			if (AnimScript.FirstRoundCount != 0) {
				UICanvas[5].alpha = 0;
				UICanvas[5].blocksRaycasts = false;
			}

			// Clamps the 99 "not owned" marker, or any other value above 6, to type 0 before it is
			// used as a table row.
			if (MainScript.PenguinType > 6) {
				MainScript.PenguinType = 0;
			}
			// The album opens on the last selected type, so AlbumArrange(0) in Start redraws that
			// same toy.
			ToyCount = MainScript.PenguinType;

			SkyColor = BGColor [MainScript.PenguinType, 0];
			for (int i = 0; i <= 4; i++) {
				SkyRender [i].color = SkyColor;
				SkyRender [i].sprite = SkySprite [BGSky [MainScript.PenguinType]];
			}
			Camera.main.backgroundColor = BGColor [MainScript.PenguinType, 1];
			for (int i = 0; i <= 2; i++) {
				Mountain [i].color = BGColor [MainScript.PenguinType, 1];
			}

			TextUI[1].color = BGColor [MainScript.PenguinType, 2];
			// Type 1 gets a dark tint on the seven UI images; every other type resets them to
			// white.
			if (MainScript.PenguinType == 1) {
				for (int i = 0; i <= 6; i++) {
					UIImage [i].color = new Color32 (38, 48, 98, 255);
				}
			} else {
				for (int i = 0; i <= 6; i++) {
					UIImage [i].color = new Color32 (255, 255, 255, 255);
				}
			}
		}

		// In the Main Room the three penguins take the body material, colors and accessory of the
		// selected type.
		if (MainScript.Room == 3) {
			SkyColor = BGColor [MainScript.PenguinType, 0];
			for (int i = 0; i <= 4; i++) {
				SkyRender [i].color = SkyColor;
				SkyRender [i].sprite = SkySprite [BGSky [MainScript.PenguinType]];
			}
			Camera.main.backgroundColor = BGColor [MainScript.PenguinType, 1];
			for (int i = 0; i <= 6; i++) {
				Mountain [i].color = BGColor [MainScript.PenguinType, 1];
			}
			if (MainScript.PenguinType == 1) {
				for (int i = 0; i <= 5; i++) {
					UIImage [i].color = new Color32 (38, 48, 98, 255);
				}
			} else {
				for (int i = 0; i <= 5; i++) {
					UIImage [i].color = new Color32 (255, 255, 255, 255);
				}
			}
			for (int i = 0; i <= 2; i++) {
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[0].material = PenguinMats[PenguinIndex[MainScript.PenguinType][i]];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[0].color = PenguinColor[MainScript.PenguinType,i];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].material = AccesoryMats[0];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].sprite = Accesory[MainScript.PenguinType];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].color = AccesoryColor[MainScript.PenguinType,i];
				// Types 1–3 drive the accessory animator with their own AccAnim value; other types
				// switch the animator off so the sprite stays still.
				if (MainScript.PenguinType == 1) {
					AccAnim[i].enabled = true;
					AccAnim[i].SetInteger("AccAnim",1);
					AccAnim[i].SetTrigger("AccTrigger");
				} else if (MainScript.PenguinType == 2) {
					AccAnim[i].enabled = true;
					AccAnim[i].SetInteger("AccAnim",2);
					AccAnim[i].SetTrigger("AccTrigger");
				} else if (MainScript.PenguinType == 3) {
					AccAnim[i].enabled = true;
					AccAnim[i].SetInteger("AccAnim",3);
					AccAnim[i].SetTrigger("AccTrigger");
				} else {
					AccAnim[i].enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Start runs after every Awake in the scene, so the theme is already painted when the canvases
	/// appear.
	/// </summary>
	void Start () {
		if (MainScript.Room == 0) {
			AdCount = UnityEngine.Random.Range (0, 3);
			CoinToss = UnityEngine.Random.Range (0, 2);
			
			// ToyIndex[0] of 0 marks a first launch: the language comes from the system setting,
			// toy 0 becomes owned and the headphones question is shown. Buttons 31 and 32 answer
			// it.
			if (MainScript.ToyIndex [0] == 0) {
				if (Application.systemLanguage == SystemLanguage.Spanish) {
					MainScript.Language = "Spanish";
				} else {
					MainScript.Language = "English";
				}
				LangP = new Lang (Path.Combine (Application.dataPath, "lang.xml"), MainScript.Language, false);
				MainScript.Tutorial = 1;
				// Setting AdCount to 0 here overrides the random draw above on a first launch.
				AdCount = 0;
				MainScript.ToyIndex [0] = 1;
				MainScript.PenguinType = 0;
				TextUI[0].text = LangP.getString ("Headphones");
				TextUI[1].text = LangP.getString ("Yes");
				TextUI[2].text = LangP.getString ("No");
				UICanvas[1].alpha = 1;
				UICanvas[1].blocksRaycasts = true;
			} else {
				LangP = new Lang (Path.Combine (Application.dataPath, "lang.xml"), MainScript.Language, false);
				UICanvas[0].alpha = 1;
				UICanvas[0].blocksRaycasts = true;
				UIObject[2].GetComponent<Animator>().SetTrigger("TitleTrigger");
			}
		}

		if (MainScript.Room == 1) {
		}

		if (MainScript.Room == 2) {
			if (MainScript.SpeakerType == 0) {
				UIObject[7].GetComponent<Image> ().sprite = SpeakerSprite[0];
			} else {
				UIObject[7].GetComponent<Image> ().sprite = SpeakerSprite[1];
			}
			// UIObject[12] appears only after something has been bought through BuyAction.
			if (MainScript.PenguinBought == 1) {
				UIObject [12].SetActive (true);
			}
			if (AnimScript.FirstRoundCount == 0) {
				UIObject[11].GetComponentInChildren<Animator>().SetTrigger("TitleTrigger");
			}
			if (AnimScript.FirstRoundCount != 0) {
				AlbumArrange (0);
			}
		}

		if (MainScript.Room == 3) {
			TextUI [3].text = MainScript.HighScore + "";
		}

		// Runs in every room but only writes text for rooms 2 and 3.
		ChangeText ();
	}

	/// <summary>
	/// Texts are picked by position in GetComponentsInChildren&lt;Text&gt;(true), which includes
	/// inactive children, so reordering the panels' hierarchy changes which label gets which
	/// string.
	/// </summary>
	public void ChangeText () {
		if (MainScript.Room == 2) {
			UIObject [2].GetComponentsInChildren<Text> (true) [0].text = LangP.getString ("Tutorial");
			UIObject [2].GetComponentsInChildren<Text> (true) [1].text = LangP.getString ("Language");
			UIObject [2].GetComponentsInChildren<Text> (true) [2].text = LangP.getString ("About");
			UIObject [2].GetComponentsInChildren<Text> (true) [3].text = LangP.getString ("RestoreIAP");
			UIObject [2].GetComponentsInChildren<Text> (true) [4].text = LangP.getString ("Back");
			UIObject [3].GetComponentsInChildren<Text> (true) [0].text = MainScript.HighScore + "";
			UIObject [3].GetComponentsInChildren<Text> (true) [1].text = LangP.getString ("High Score");
			UIObject [3].GetComponentsInChildren<Text> (true) [2].text = MainScript.TotalSteps + "";
			UIObject [3].GetComponentsInChildren<Text> (true) [3].text = LangP.getString ("Total Steps");
			UIObject [3].GetComponentsInChildren<Text> (true) [4].text = LangP.getString ("Back");
			UIObject [3].GetComponentsInChildren<Text> (true) [5].text = LangP.getString ("Rank");
			UIObject [3].GetComponentsInChildren<Text> (true) [6].text = LangP.getString ("Scoreboard");
			UIObject [4].GetComponentsInChildren<Text> (true) [0].text = LangP.getString ("Back");
			UIObject [5].GetComponentsInChildren<Text> (true) [0].text = LangP.getString ("Back");
		}
		if (MainScript.Room == 3) {
			// Positions 1 and 3 are skipped here, so they keep whatever is written elsewhere, such
			// as the score values.
			UIObject [2].GetComponentsInChildren<Text> (true) [0].text = LangP.getString ("Results");
			UIObject [2].GetComponentsInChildren<Text> (true) [2].text = LangP.getString ("Score");
			UIObject [2].GetComponentsInChildren<Text> (true) [4].text = LangP.getString ("High Score");
			UIObject [2].GetComponentsInChildren<Text> (true) [5].text = LangP.getString ("Okay");
			UIObject [2].GetComponentsInChildren<Text> (true) [6].text = LangP.getString ("Rank");
			UIObject [8].GetComponent<Text> ().text = LangP.getString ("You");
		}
	}
	
	/// <summary>
	/// Fires the penguins' Default2 animation and gives it 0.2 seconds before the Main Room loads
	/// asynchronously.
	/// </summary>
	private IEnumerator GameStart() {
		PenObject[0].GetComponentInChildren<Animator>().SetTrigger("Default2");
		PenObject[1].GetComponentInChildren<Animator>().SetTrigger("Default2");
		PenObject[2].GetComponentInChildren<Animator>().SetTrigger("Default2");
		yield return new WaitForSeconds(0.2f);

		loadLevel=SceneManager.LoadSceneAsync("Main Room");
		while (!loadLevel.isDone){
			yield return null;
		}
	}
	
	/// <summary>
	/// One entry point for buttons: each code is tested by its own if, and because the codes differ
	/// at most one branch runs, though 19 can call back in with 12.
	/// </summary>
	public void ButtonAction(int ButtonValue) {
		// Each branch only toggles canvases, sounds, statics and scene loads; alpha with
		// blocksRaycasts hides a canvas and stops it taking clicks.
		if (ButtonValue == 1) {
			MainScript.Room = 2;
			SceneManager.LoadScene ("Toy Room");
		}
		if (ButtonValue == 2) {
			TextUI[1].text = string.Empty;
			UIBeats.clip = UIAudio [0];
			UIBeats.Play ();
			UICanvas[0].alpha = 0;
			UICanvas[0].blocksRaycasts = false;
			for (int i = 0; i <= 2; i++) {
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[0].color = EmptyColor;
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].color = EmptyColor;
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[2].enabled = false;
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[3].enabled = false;
			}
			UICanvas[1].alpha = 1;
			UICanvas[1].blocksRaycasts = true;
		}
		if (ButtonValue == 3) {
			UIBeats.clip = UIAudio [0];
			UIBeats.Play ();
			MainScript.Tutorial = 101;
			MainScript.Room = 1;
			SceneManager.LoadScene ("Tutorial Room");
		}
		if (ButtonValue == 4) {
			AlbumArrange (0);
			SaveSettingData ();
			UICanvas[1].alpha = 0;
			UICanvas[1].blocksRaycasts = false;
		}
		if (ButtonValue == 5) {
			TextUI[1].text = string.Empty;
			UIBeats.clip = UIAudio [0];
			UIBeats.Play ();
			UICanvas[0].alpha = 0;
			UICanvas[0].blocksRaycasts = false;
			for (int i = 0; i <= 2; i++) {
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[0].color = EmptyColor;
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].color = EmptyColor;
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[2].enabled = false;
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[3].enabled = false;
			}
			// Medal tiers by high score: 160 or more gives Medal[2], 96–159 gives Medal[1] and
			// 48–95 gives Medal[0]. A score of 100 therefore shows Medal[1], and below 48 the
			// sprite is left unchanged.
			if (MainScript.HighScore >= 160) {
				UIObject [6].GetComponent<Image> ().sprite = Medal [2];
			} else if (MainScript.HighScore >= 96) {
				UIObject [6].GetComponent<Image> ().sprite = Medal [1];
			} else if (MainScript.HighScore >= 48) {
				UIObject [6].GetComponent<Image> ().sprite = Medal [0];
			}
			UICanvas[2].alpha = 1;
			UICanvas[2].blocksRaycasts = true;
		}
		if (ButtonValue == 6) {
			UIBeats.clip = UIAudio [0];
			UIBeats.Play ();
			UICanvas[3].alpha = 1;
			UICanvas[3].blocksRaycasts = true;
			UICanvas[1].alpha = 0;
			UICanvas[1].blocksRaycasts = false;
		}
		if (ButtonValue == 7) {
			UIBeats.clip = UIAudio [0];
			UIBeats.Play ();
			UICanvas[4].alpha = 1;
			UICanvas[4].blocksRaycasts = true;
			UICanvas[1].alpha = 0;
			UICanvas[1].blocksRaycasts = false;
		}
		if (ButtonValue == 8) {
			UIBeats.clip = UIAudio [0];
			UIBeats.Play ();
			UICanvas[3].alpha = 0;
			UICanvas[3].blocksRaycasts = false;
			UICanvas[4].alpha = 0;
			UICanvas[4].blocksRaycasts = false;
			UICanvas[1].alpha = 1;
			UICanvas[1].blocksRaycasts = true;
		}
		if (ButtonValue == 9) {
			AlbumArrange (0);
			UICanvas[2].alpha = 0;
			UICanvas[2].blocksRaycasts = false;
		}
		if (ButtonValue == 10) {
			// A PenguinType of 99 means the shown toy is not owned. Room is set to 3 before the
			// load, so a second tap during the 0.2 second wait fails the Room == 2 test and cannot
			// start a second load.
			if (MainScript.PenguinType != 99 && MainScript.Room == 2) {
				UIBeats.Play ();
				MainScript.Tutorial = 0;
				MainScript.Room = 3;
				StartCoroutine(GameStart());
			}
		}
		if (ButtonValue == 12) {
			MainScript.Room = 2;
			SceneManager.LoadScene("Toy Room");
		}
		// Ignored while an ad is showing. A score of 160 or more unlocks toy 6 once, saves at once
		// and shows the congratulation; otherwise it goes straight back to the Toy Room.
		if (ButtonValue == 19) {
			if (!AdLock) {
				UICanvas[0].alpha = 0;
				UICanvas[0].blocksRaycasts = false;
				if (MainScript.Score >= 160 && MainScript.ToyIndex[6] == 0) {
					UIBeats.clip = UIAudio [2];
					UIBeats.Play ();
					MainScript.ToyIndex[6] = 1;
					SaveSettingData ();
					TextUI [0].text = LangP.getString ("Congrats");
					TextUI [1].text = LangP.getString ("GoldText");
					UIObject [1].SetActive (true);
				} else {
					ButtonAction (12);
				}
			}
		}
		if (ButtonValue == 30) {
			UIBeats.clip = UIAudio [0];
			UIBeats.Play ();
			// Flips SpeakerType between 0 and 1, swaps the icon to match and saves at once.
			if (MainScript.SpeakerType == 1) {
				MainScript.SpeakerType = 0;
				UIObject [7].GetComponent<Image> ().sprite = SpeakerSprite[0];
			} else {
				MainScript.SpeakerType = 1;
				UIObject [7].GetComponent<Image> ().sprite = SpeakerSprite[1];
			}
			SaveSettingData ();
		}
		if (ButtonValue == 31) {
			UIBeats.clip = UIAudio [0];
			UIBeats.Play ();
			UICanvas[1].alpha = 0;
			UICanvas[1].blocksRaycasts = false;
			// The headphones answer: 31 stores SpeakerType 0 and 32 stores 1, then both open the
			// tutorial.
			MainScript.SpeakerType = 0;
			MainScript.Room = 1;
			SceneManager.LoadScene ("Tutorial Room");
		}
		if (ButtonValue == 32) {
			UIBeats.clip = UIAudio [0];
			UIBeats.Play ();
			UICanvas[1].alpha = 0;
			UICanvas[1].blocksRaycasts = false;
			MainScript.SpeakerType = 1;
			MainScript.Room = 1;
			SceneManager.LoadScene ("Tutorial Room");
		}
	}

	/// <summary>
	/// Marks toy BuyValue as owned and records that a purchase happened. The toy is selected only
	/// if the album is showing it, because selecting it otherwise would change PenguinType to a toy
	/// not on screen.
	/// </summary>
	public void BuyAction (int BuyValue) {
		MainScript.PenguinBought = 1;
		MainScript.ToyIndex [BuyValue] = 1;

		if (ToyCount == BuyValue) {
			MainScript.PenguinType = BuyValue;
			AlbumArrange (0);
		}

		SaveSettingData ();
	}

	/// <summary>
	/// Moves the album by ArrangeValue and wraps the result: 6 + 1 gives 7 and wraps to 0, and 0 −
	/// 1 gives −1 and wraps to 6. Steps larger than one are not reduced modulo 7. A value of 0
	/// redraws the current toy.
	/// </summary>
	public void AlbumArrange (int ArrangeValue) {
		int previousToy = ToyCount;
		ToyCount += ArrangeValue;
		if (ToyCount > 6) {
			ToyCount = 0;
		} else if (ToyCount < 0) {
			ToyCount = 6;
		}

		// An unowned toy 6 is drawn as a solid black shape with no accessory animation, using
		// BGColor[0,2], which is opaque black.
		if (ToyCount == 6 && MainScript.ToyIndex[6] == 0) {
			for (int i = 0; i <= 2; i++) {
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[0].material = PenguinMats[0];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[0].color = BGColor [0, 2];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].material = AccesoryMats[0];
				AccAnim [i].enabled = false;
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].sprite = Accesory[ToyCount];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].color = BGColor [0, 2];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[2].enabled = false;
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[3].enabled = false;
			}
		} else {
			for (int i = 0; i <= 2; i++) {
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[0].material = PenguinMats[PenguinIndex[ToyCount][i]];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[0].color = PenguinColor[ToyCount,i];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].material = AccesoryMats[0];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].sprite = Accesory[ToyCount];
				PenObject[i].GetComponentsInChildren<SpriteRenderer>()[1].color = AccesoryColor[ToyCount,i];
				if (ToyCount == 1) {
					AccAnim[i].enabled = true;
					AccAnim[i].SetInteger("AccAnim",1);
					AccAnim[i].SetTrigger("AccTrigger");
				} else if (ToyCount == 2) {
					AccAnim[i].enabled = true;
					AccAnim[i].SetInteger("AccAnim",2);
					AccAnim[i].SetTrigger("AccTrigger");
				} else if (ToyCount == 3) {
					AccAnim[i].enabled = true;
					AccAnim[i].SetInteger("AccAnim",3);
					AccAnim[i].SetTrigger("AccTrigger");
				} else {
					AccAnim[i].enabled = false;
				}
				// The third and fourth sprite renderers are shown only while the current toy is
				// not owned.
				if (MainScript.ToyIndex [ToyCount] == 1) {
					PenObject[i].GetComponentsInChildren<SpriteRenderer>()[2].enabled = false;
					PenObject[i].GetComponentsInChildren<SpriteRenderer>()[3].enabled = false;
				} else {
					PenObject[i].GetComponentsInChildren<SpriteRenderer>()[2].enabled = true;
					PenObject[i].GetComponentsInChildren<SpriteRenderer>()[3].enabled = true;
				}
			}
		}
		// The previously shown toy's buy button is hidden before the button for the current case
		// is shown. An owned toy shows BuyButton[0], and an unowned one sets PenguinType to 99 so
		// the game cannot start and the save keeps the last owned type.
		if (FirstArrange == false) {
			MainScript.PenguinType = ToyCount;
			TextUI[1].text = LangP.getString ("ChooseA");
			TextUI[2].text = LangP.getString ("Start");
			FirstArrange = true;
		} else if (MainScript.ToyIndex[ToyCount] == 1) {
			MainScript.PenguinType = ToyCount;
			TextUI[1].text = LangP.getString ("ChooseA");
			TextUI[2].text = LangP.getString ("Start");
			UIObject [9].SetActive (false);
			BuyButton [previousToy].SetActive(false);
			BuyButton [0].SetActive (true);
		} else {
			MainScript.PenguinType = 99;
			BuyButton [previousToy].SetActive (false);
			// Toy 6 has no purchase button of its own: it shows UIObject[9], the IAP2 text and
			// BuyButton[0], while toys 1–5 show their own BuyButton.
			if (ToyCount == 6) {
				TextUI[2].text = string.Empty;
				UIObject [9].SetActive (true);
				TextUI [1].text = LangP.getString ("IAP2");
				BuyButton [0].SetActive (true);
			} else {
				UIObject [9].SetActive (false);
				TextUI [1].text = LangP.getString ("IAP1");
				BuyButton [0].SetActive (false);
				BuyButton [ToyCount].SetActive (true);
			}
		}
		UICanvas[0].alpha = 1;
		UICanvas[0].blocksRaycasts = true;
		UIBeats.PlayDelayed (0);

		// An unowned toy 6 borrows type 0's sky, camera and text colors and leaves UIImage tints
		// as they were.
		if (ToyCount == 6 && MainScript.ToyIndex[6] == 0) {
			SkyColor = BGColor [0, 0];
			for (int i = 0; i <= 4; i++) {
				SkyRender [i].color = SkyColor;
				SkyRender [i].sprite = SkySprite [BGSky[0]];
			}
			Camera.main.backgroundColor = BGColor [0, 1];
			for (int i = 0; i <= 2; i++) {
				Mountain [i].color = BGColor [0, 1];
			}
			TextUI[1].color = BGColor [0, 2];
		} else {
			SkyColor = BGColor [ToyCount, 0];
			for (int i = 0; i <= 4; i++) {
				SkyRender [i].color = SkyColor;
				SkyRender [i].sprite = SkySprite [BGSky[ToyCount]];
			}
			Camera.main.backgroundColor = BGColor [ToyCount, 1];
			for (int i = 0; i <= 2; i++) {
				Mountain [i].color = BGColor [ToyCount, 1];
			}
			TextUI[1].color = BGColor [ToyCount, 2];
			if (ToyCount == 1) {
				for (int i = 0; i <= 6; i++) {
					UIImage [i].color = new Color32 (38, 48, 98, 255);
				}
			} else {
				for (int i = 0; i <= 6; i++) {
					UIImage [i].color = new Color32 (255, 255, 255, 255);
				}
			}
		}

		PenObject [0].GetComponentInChildren<Animator>().SetTrigger("BlopTrigger");
	}
	
	/// <summary>
	/// With activation held, progress stops at 0.9 once loading is done. The title trigger fires
	/// only when the first round has not been played yet.
	/// </summary>
	private IEnumerator LoadMainRoom() {
		loadLevel=SceneManager.LoadSceneAsync("Main Room");
		loadLevel.allowSceneActivation = false;
		
		while (loadLevel.progress < 0.9f){
			yield return null;
		}
		if (AnimScript.FirstRoundCount == 0) {
			UIObject [11].GetComponentInChildren<Animator>().SetTrigger("TitleTrigger");
		}
		yield return loadLevel;
	}

	/// <summary>
	/// Reloads the lookup for the chosen language, returns from the language canvas to the settings
	/// canvas and rewrites the labels. The choice is written to disk only at the next
	/// SaveSettingData.
	/// </summary>
	public void ChangeLanguage(string LangC) {
		UIBeats.clip = UIAudio [0];
		UIBeats.Play ();
		MainScript.Language = LangC;
		LangP = new Lang (Path.Combine (Application.dataPath, "lang.xml"), MainScript.Language, false);
		UICanvas[1].alpha =1;
		UICanvas[1].blocksRaycasts = true;
		UICanvas[4].alpha = 0;
		UICanvas[4].blocksRaycasts = false;
		ChangeText ();
	}

	/// <summary>
	/// Copies the MainScript statics into SaveScript.GameData and overwrites save.binary in the
	/// persistent data folder.
	/// </summary>
	public void SaveSettingData() {
		SaveScript.GameData.IndexData = MainScript.ToyIndex;
		SaveScript.GameData.ScoreData = MainScript.HighScore;
		SaveScript.GameData.StepData = MainScript.TotalSteps;
		SaveScript.GameData.LangData = MainScript.Language;
		SaveScript.GameData.BoughtData = MainScript.PenguinBought;
		// The 99 "not owned" marker is never written, so the saved selection stays the last owned
		// type.
		if (MainScript.PenguinType != 99) {
			SaveScript.GameData.PenguinData = MainScript.PenguinType;
		}
		SaveScript.GameData.OffsetData = MainScript.MyOffset [0];
		SaveScript.GameData.OffsetDataB = MainScript.MyOffset [1];
		SaveScript.GameData.SpeakerData = MainScript.SpeakerType;
		// AdTime is stored as formatted text and turned back into a DateTime by LoadSettingData.
		SaveScript.GameData.TimeData = MainScript.AdTime.ToString("yyyy-MM-dd HH:mm tt");
		BinaryFormatter binaryFormatter = new BinaryFormatter ();
		FileStream file = File.Create (Application.persistentDataPath + "/save.binary");
		binaryFormatter.Serialize (file, SaveScript.GameData);
		file.Close ();
	}

	/// <summary>
	/// A missing file leaves all statics unchanged. If deserializing throws SerializationException,
	/// nothing is applied, and the finally block still closes the file. Other exceptions propagate.
	/// </summary>
	public void LoadSettingData() {
		if (File.Exists (Application.persistentDataPath + "/save.binary")) {
			BinaryFormatter binaryFormatter = new BinaryFormatter ();
			FileStream file = File.Open (Application.persistentDataPath + "/save.binary", FileMode.Open);
			try {
				SaveScript.GameData = (SaveScript)binaryFormatter.Deserialize (file);
			} catch (System.Runtime.Serialization.SerializationException) {
				return;
			} finally {
				file.Close ();
			}
			MainScript.ToyIndex = SaveScript.GameData.IndexData;
			MainScript.HighScore = SaveScript.GameData.ScoreData;
			MainScript.TotalSteps = SaveScript.GameData.StepData;
			MainScript.PenguinBought = SaveScript.GameData.BoughtData;
			MainScript.Language = SaveScript.GameData.LangData;
			MainScript.PenguinType = SaveScript.GameData.PenguinData;
			MainScript.MyOffset [0] = SaveScript.GameData.OffsetData;
			MainScript.MyOffset [1] = SaveScript.GameData.OffsetDataB;
			MainScript.SpeakerType = SaveScript.GameData.SpeakerData;
			// DateTime.Parse throws if the stored text cannot be read as a date.
			MainScript.AdTime = DateTime.Parse (SaveScript.GameData.TimeData);
		}
	}

	/// <summary>
	/// Does nothing when no rewarded video is ready. AdLock is set before Show, and AdTime records
	/// when the ad started, not when it finished.
	/// </summary>
	public void ShowRewardedAd() {
		if (Advertisement.IsReady("rewardedVideo")) {
			AdLock = true; 
			var options = new ShowOptions {resultCallback = HandleShowResult};
			Advertisement.Show("rewardedVideo", options);
			MainScript.AdTime = System.DateTime.Now;
			UICanvas[5].alpha = 0;
			UICanvas[5].blocksRaycasts = false;
		}
	}

	/// <summary>
	/// Every result clears AdLock. Only a finished ad recolors the ad panel's second image and
	/// saves, which also persists the AdTime set in ShowRewardedAd.
	/// </summary>
	void HandleShowResult (ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Finished:
			UIObject[5].GetComponentsInChildren<Image>(true)[1].color = new Color32 (77,74,134,255);
			AdLock = false;
			SaveSettingData ();
			break;
		case ShowResult.Skipped:
			AdLock = false;
			break;
		case ShowResult.Failed:
			AdLock = false;
			break;
		}
	}

	/// <summary>
	/// ShareBool tells OnApplicationPause to call ResumeUnity when the app returns from the share
	/// sheet.
	/// </summary>
	public void TweetCall() {
		if (!AdLock) {
			string textToPost = LangP.getString ("TweetA") + MainScript.Score + LangP.getString ("TweetB")+
				" https://play.google.com/store/apps/details?id=com.Welnodex.PenguinMarch";
			
			ShareSheet _shareComposer = new ShareSheet();
			_shareComposer.Text = textToPost;
			_shareComposer.AttachScreenShot();
			ShareBool = true;
			NPBinding.UI.SetPopoverPointAtLastTouchPosition();

			NPBinding.Sharing.ShowView(_shareComposer, FinishedSharing);
		}
	}
	
	private void FinishedSharing(eShareResult _result) {
	}

	public void TweetCallAlt() {
		string textToPost = LangP.getString ("TweetA") + MainScript.Score + LangP.getString ("TweetB")+
			" https://play.google.com/store/apps/details?id=com.Welnodex.PenguinMarch";
		ShareToTwitter(textToPost);
	}

	/// <summary>
	/// Builds a tweet-intent address with the text and language URL-escaped and opens it in the
	/// external browser.
	/// </summary>
	public void ShareToTwitter(string textToDisplay)
	{
		Application.OpenURL(TWITTER_ADDRESS + 
		                    "?text=" + WWW.EscapeURL(textToDisplay) + 
		                    "&lang=" + WWW.EscapeURL(TWEET_LANGUAGE));
	}

	/// <summary>
	/// Restore is started only on Apple platforms and completes asynchronously. ButtonAction(4)
	/// runs immediately on every platform, redrawing the album, saving and closing the settings
	/// canvas without waiting for the restore callback.
	/// </summary>
	public void RestorePurchases()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
		    Application.platform == RuntimePlatform.OSXPlayer ||
		    Application.platform == RuntimePlatform.tvOS)
		{
			// Fetch the Apple store-specific subsystem.
			var apple = IAPButton.IAPButtonStoreManager.Instance.ExtensionProvider.GetExtension<IAppleExtensions> ();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions (OnTransactionsRestored);
		}
		ButtonAction (4);
	}

	private void OnTransactionsRestored(bool success)
	{
	}

	/// <summary>
	/// Swaps each position t with a random position from t to the end, which shuffles the array in
	/// place; an empty array is left as it is.
	/// </summary>
	private void ShuffleArray(int[] m_array) {
		for (int t = 0; t < m_array.Length; t++ )
		{
			int tmp = m_array[t];
			int r = UnityEngine.Random.Range(t, m_array.Length);
			m_array[t] = m_array[r];
			m_array[r] = tmp;
		}
	}

	/// <summary>
	/// Runs on resume only. It resumes after a share if one was open, then reports app activation
	/// to Facebook, initializing the SDK first outside the start scene.
	/// </summary>
	void OnApplicationPause(bool ispaused) { 
		if (!ispaused) { 
			if (ShareBool) {
				this.ResumeUnity();
				ShareBool = false;
			}
			if (FB.IsInitialized)
			{
				// Signal an app activation App Event
				FB.ActivateApp();
			}
			else
			{
				if (MainScript.Room != 0) {
					FB.Init(delegate ()
					        {
						// Signal an app activation App Event
						FB.ActivateApp();
					},
					        null,
					        null);
				}
			}

			// A Tutorial value above 100 is set only by ButtonAction(3), the replay from settings,
			// so resuming during that replay returns to the Toy Room.
			if (MainScript.Room == 1 && MainScript.Tutorial > 100) {
				MainScript.Room = 2;
				SceneManager.LoadScene ("Toy Room");
			}
		} 
	} 
}
