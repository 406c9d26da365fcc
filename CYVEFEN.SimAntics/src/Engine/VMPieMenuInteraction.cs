namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// One entry of a pie menu.
    /// </summary>
    public class VMPieMenuInteraction
    {
        public string Name { get; set; }
        public int ID;
        public short Param0;
        public VMEntity Callee;
        public bool Global;
    }
}
