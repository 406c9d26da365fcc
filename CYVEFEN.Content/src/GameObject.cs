using CYVEFEN.Files.Formats.IFF.Chunks;

namespace CYVEFEN.Content
{
    /// <summary>
    /// An object type: its definition and the resource (files) it was read from.
    /// </summary>
    public class GameObject
    {
        public uint GUID;
        public OBJD OBJ;
        public GameObjectResource Resource;
    }
}
