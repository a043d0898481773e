namespace Assets.Scripts.Spells
{
    /// <summary>
    /// How long AutoSpellCaster holds a cast: end at once, after one frame, or for continuousTime.
    /// </summary>
    public enum CastContinueMode
    {
        NOTHING,
        FRAME_DELAY,
        CONTINUOUS
    }
}
