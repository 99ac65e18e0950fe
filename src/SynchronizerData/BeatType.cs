namespace SynchronizerData
{
    /// <summary>
    /// What a BeatObserver has been told of since its last frame; flags, so kinds can combine.
    /// </summary>
    [System.Flags]
    public enum BeatType
    {
        None = 0,
        OnBeat = 1
    }
}
