namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// The operand of a Push Interaction step: which interaction (TTA index) to push.
    /// </summary>
    public class VMPushInteractionOperand
    {
        public int Interaction;
    }
}
