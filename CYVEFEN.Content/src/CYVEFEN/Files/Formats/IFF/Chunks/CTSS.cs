namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// An object's catalogue strings (CTSS): 0 its name, 1 its description; the payload is a STR#'s.
    /// </summary>
    public class CTSS : STR
    {
    }
}
