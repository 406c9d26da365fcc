namespace CYVEFEN.SimAntics.Engine.Scopes
{
    /// <summary>
    /// Where an animation is looked up.
    /// </summary>
    public enum VMAnimationScope
    {
        Object,
        Misc,
        PersonStock,
        StackObject
    }
}
