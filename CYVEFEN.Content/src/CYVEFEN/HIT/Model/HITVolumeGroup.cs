namespace CYVEFEN.HIT.Model
{
    /// <summary>
    /// The groups of sound that each have a master volume.
    /// </summary>
    public enum HITVolumeGroup
    {
        FX,
        MUSIC,
        VOICE,
        AMBIENCE
    }
}
