namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// The operand of a Push Interaction step: which interaction (TTA index) to push, and at what
    /// priority (0: a user's).
    /// </summary>
    public class VMPushInteractionOperand
    {
        public int Interaction;
        public byte Priority;
    }
}
