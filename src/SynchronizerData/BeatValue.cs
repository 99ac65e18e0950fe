/*
 * Enumerates beat values: plain and dotted sixteenth through whole, plus two fall entries.
 */
namespace SynchronizerData
{
    public enum BeatValue
    {
        /// <summary>
        /// None is zero, so unset fields default to it.
        /// </summary>
        None,
        SixteenthBeat,
        SixteenthDottedBeat,
        EighthBeat,
        EighthDottedBeat,
        QuarterBeat,
        QuarterDottedBeat,
        HalfBeat,
        HalfDottedBeat,
        WholeBeat,
        WholeDottedBeat,
        FallBeat,
        FallBeat120
    }
}
