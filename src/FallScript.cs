/*
 * Drives a penguin hit sequence through trigger colliders, and holds handler methods that play
 * sounds, change scene or remove this object. The colliders are told apart by TriggerInt and share
 * the static AnimScript.FallIntScript step. A hit acts only when the step matches one that this
 * collider handles, and advancing the step hands the next hit to a given collider. Each hit sets
 * HitInt on PenAnim[3], sets FallInt on one or two other penguin animators, and plays SE[0] on
 * Beats[2].
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Facebook.Unity;

public class FallScript : MonoBehaviour
{
    public Animator[] PenAnim;

    public AudioSource[] Beats;

    public AudioClip[] SE;

    public CanvasGroup Misc;

    public Sprite[] Circle;

    public bool AnimTrigger;
    public int TriggerInt;
    public SpriteRenderer[] SkyRender;
    public Sprite[] SkySprite;

    public UIScript TitleUIScript;

    public AnimScript MainAnimScript;
    public PlayableDirector PenguinDirector;

    void OnTriggerEnter2D(Collider2D other)
    {
        // Steps 3 and 4 belong to the TriggerInt 2 collider, and steps 2 and 5 belong to
        // TriggerInt 3. Any other pairing of step and TriggerInt is ignored.
        if (TriggerInt == 2)
        {
            if (AnimScript.FallIntScript == 3)
            {
                // 4. BOTTOM >> TOP
                PenAnim[3].SetInteger("HitInt", 3);
                PenAnim[3].SetTrigger("HitTrigger");

                PenAnim[0].SetInteger("FallInt", 6);
                PenAnim[0].SetTrigger("FallTrigger");

                PenAnim[1].SetInteger("FallInt", 7);
                PenAnim[1].SetTrigger("FallTrigger");

                Beats[2].clip = SE[0];
                Beats[2].Play();
                // Moving to 4 arms step 5 (TOP) on the TriggerInt 3 collider.
                AnimScript.FallIntScript = 4;
            }
            else if (AnimScript.FallIntScript == 2)
            {
                // 3. MIDDLE RIGHT
                PenAnim[3].SetInteger("HitInt", 4);
                PenAnim[3].SetTrigger("HitTrigger");

                PenAnim[1].SetInteger("FallInt", 4);
                PenAnim[1].SetTrigger("FallTrigger");

                Beats[2].clip = SE[0];
                Beats[2].Play();
                // Hands off to step 4 (BOTTOM >> TOP), which only the TriggerInt 2 collider picks up.
                AnimScript.FallIntScript = 3;
            }
        }
        else if (TriggerInt == 3)
        {
            if (AnimScript.FallIntScript == 4)
            {
                // 5. TOP
                PenAnim[3].SetInteger("HitInt", 2);
                PenAnim[3].SetTrigger("HitTrigger");

                PenAnim[2].SetInteger("FallInt", 8);
                PenAnim[2].SetTrigger("FallTrigger");

                Beats[2].clip = SE[0];
                Beats[2].Play();
                // No branch here reacts to 0, so no further hits act until FallIntScript becomes 1
                // again.
                AnimScript.FallIntScript = 0;
            }
            else if (AnimScript.FallIntScript == 1)
            {
                // 2. MIDDLE LEFT

                PenAnim[3].SetInteger("HitInt", 1);
                PenAnim[3].SetTrigger("HitTrigger");

                PenAnim[2].SetInteger("FallInt", 2);
                PenAnim[2].SetTrigger("FallTrigger");

                PenAnim[0].SetInteger("FallInt", 3);
                PenAnim[0].SetTrigger("FallTrigger");

                Beats[2].clip = SE[0];
                Beats[2].Play();
                // Moves to step 3 (MIDDLE RIGHT), which the TriggerInt 2 collider handles.
                AnimScript.FallIntScript = 2;
            }

        }
    }

    /// <summary>
    /// Acts only when MainScript.Room is 0. When MainScript.Tutorial is 1 it resets the penguin
    /// type and loads the tutorial room as Room 1; otherwise it loads the toy room as Room 2.
    /// </summary>
    public void Title()
    {
        if (MainScript.Room == 0)
        {
            // Freezes this object's own animator before the scene load.
            this.gameObject.GetComponent<Animator>().speed = 0;
            if (MainScript.Tutorial == 1)
            {
                MainScript.PenguinType = 0;
                MainScript.Room = 1;
                SceneManager.LoadScene("Tutorial Room");
            }
            else
            {
                MainScript.Room = 2;
                SceneManager.LoadScene("Toy Room");
            }
        }
    }

    public void Title2()
    {
        TitleUIScript.AlbumArrange(0);
    }

    public void GameOver1()
    {
        Beats[0].clip = SE[0];
        // A delay of zero starts playback at once.
        Beats[0].PlayDelayed(0);
    }

    public void GameOver2()
    {
        MainAnimScript.GameOverDelayed();
    }

    public void RoundTextHide()
    {
        if (MainScript.Round == 1 && MainScript.PenguinType == 0)
        {
            // Only round 1 with penguin type 0 makes Misc fully opaque; otherwise its alpha is
            // left unchanged.
            Misc.alpha = 1;
        }
    }

    public void RoundTextFade()
    {
        if (AnimTrigger)
        {
            // Fires IdleTrigger on the first Animator found on this object or its children, and
            // only when AnimTrigger is set.
            GetComponentInChildren<Animator>().SetTrigger("IdleTrigger");
        }
    }

    public void EggClick()
    {
        Beats[0].clip = SE[0];
        Beats[0].Play();
    }

    public void DestroyNote()
    {
        // Destroys the whole GameObject, not just this component.
        Destroy(gameObject);
    }
}
