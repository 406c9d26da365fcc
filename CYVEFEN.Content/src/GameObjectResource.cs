using System.IO;
using CYVEFEN.Files.Formats.IFF;

namespace CYVEFEN.Content
{
    /// <summary>
    /// The files of an object type: its own IFF and the semi-global it names (null when none).
    /// </summary>
    public class GameObjectResource : GameIffResource
    {
        public string Name;
        public GameGlobal SemiGlobal;

        public GameObjectResource(IffFile iff, GameGlobal semiGlobal) : base(iff)
        {
            SemiGlobal = semiGlobal;
            Name = Path.GetFileNameWithoutExtension((iff.Filename ?? "").Replace('\\', '/'));
        }
    }
}
