namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// A way from one room to another.
    /// </summary>
    public class VMRoomPortal
    {
        public short ObjectID;
        public ushort TargetRoom;
    }
}
