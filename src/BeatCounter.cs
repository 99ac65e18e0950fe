using UnityEngine;
using SynchronizerData;

/// <summary>
/// Counts notes of its beatValue at MainScript.Tempo beats a minute from BeatSynchronizer.StartTime
/// on the audio clock, and tells its observers of each one, once.
/// </summary>
public class BeatCounter : MonoBehaviour {
	
	public BeatValue beatValue;
	
	public BeatObserver[] observers;
	
	private int BeatNum = 0;
	
	public void ReSync () {
		BeatNum = 0;
	}
	
	/// <summary>
	/// Note length in seconds. BeatValue runs from the sixteenth, a quarter of a beat, each plain
	/// value twice the one before it and each dotted one half as long again as its plain one. The
	/// Fall values and None count nothing.
	/// </summary>
	private double NoteLength () {
		int step = (int)beatValue - (int)BeatValue.SixteenthBeat;
		if (step < 0 || beatValue >= BeatValue.FallBeat) {
			return 0;
		}
		return 15.0 / MainScript.Tempo * (1 << (step / 2)) * (step % 2 == 1 ? 1.5 : 1);
	}
	
	void Update () {
		double length = NoteLength();
		// One note a frame at most: a frame that ran late hands the next note to the next frame, so
		// none is lost.
		if (length > 0 && AudioSettings.dspTime >= BeatSynchronizer.StartTime + (BeatNum + 1) * length) {
			BeatNum++;
			foreach (BeatObserver observer in observers) {
				observer.BeatNotify(BeatType.OnBeat);
			}
		}
	}
}
