using CYVEFEN.Files.Formats.IFF;

namespace CYVEFEN.Content
{
    /// <summary>
    /// Chunks read from one IFF file.
    /// </summary>
    public class GameIffResource
    {
        public IffFile MainIff;

        public GameIffResource(IffFile iff)
        {
            MainIff = iff;
        }

        /// <summary>
        /// The chunk of this type and id, or null.
        /// </summary>
        public virtual T Get<T>(ushort id) where T : IffChunk
        {
            return MainIff?.Get<T>(id);
        }
    }
}
