using UnityEngine;

/// <summary>
/// Owns the round's beat clock on the audio clock. The clips are made at MainScript.TrackTempo, so
/// the step track plays at pitch Tempo / TrackTempo: a slot of 15/TrackTempo seconds of clip then
/// lasts 15/Tempo seconds of AudioSettings.dspTime, as the counters count it.
/// </summary>
public class BeatSynchronizer : MonoBehaviour {
	
	public AudioSource audioSource;
	
	/// <summary>
	/// The dspTime the round's clock started at; every BeatCounter counts from it.
	/// </summary>
	public static double StartTime;
	
	public void Resync () {
		audioSource.pitch = MainScript.Tempo / MainScript.TrackTempo;
		StartTime = AudioSettings.dspTime;
	}
}
