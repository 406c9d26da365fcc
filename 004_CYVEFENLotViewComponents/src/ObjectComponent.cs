namespace CYVEFEN.LotView.Components
{
    /// <summary>
    /// A game object as the lot view shows it, with the room it is lit by.
    /// </summary>
    public class ObjectComponent : EntityComponent
    {
        public ushort Room;
    }
}
