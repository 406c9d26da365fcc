namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// The per-object values every entity carries beside its attributes.
    /// </summary>
    public enum VMStackObjectVariable : short
    {
        Graphic = 0,
        DirtyLevel = 1,
        LightingContribution = 2,
        UseCount = 3,
        Count = 4
    }
}
