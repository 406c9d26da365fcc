namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// The names of a tree table's interactions (TTAs), by TTA index; the payload is a STR#'s.
    /// </summary>
    public class TTAs : STR
    {
    }
}
