using CYVEFEN.Files.Formats.IFF;

namespace CYVEFEN.Content
{
    /// <summary>
    /// A semi-global file: routines and strings shared by the objects that name it.
    /// </summary>
    public class GameGlobal
    {
        public IffFile Iff;
        public GameIffResource Resource;

        public GameGlobal(IffFile iff)
        {
            Iff = iff;
            Resource = new GameIffResource(iff);
        }
    }
}
