using UnityEngine;
using SynchronizerData;

/// <summary>
/// Holds the beats its counters report. A beat reported during one frame shows in beatMask from
/// the end of that frame to the end of the next, so every script reads it in exactly one Update,
/// whichever runs first.
/// </summary>
public class BeatObserver : MonoBehaviour {
	
	public BeatType beatMask;
	
	private BeatType nextMask;
	
	public void BeatNotify (BeatType beatType) {
		nextMask |= beatType;
	}
	
	void LateUpdate () {
		beatMask = nextMask;
		nextMask = BeatType.None;
	}
}
