using UnityEngine;

using Facebook.Unity;

public class FBSDKScript : MonoBehaviour
{
    /// <summary>
    /// Init runs once per app run. When this object is created again after the SDK is up, only the
    /// activation event is sent.
    /// </summary>
    void Awake()
    {
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an activation event internally
            FB.ActivateApp();
        }
    }

    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
            
        } else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Timescale 0 stops scaled time while the overlay covers the game. Returning sets it to 1,
    /// replacing any other scale.
    /// </summary>
    void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // pause the game - we will need to hide
            Time.timeScale = 0;
            
        }
        else
        { 
            // start the game back up - we're getting focus again
            Time.timeScale = 1;
        }
    }
}
