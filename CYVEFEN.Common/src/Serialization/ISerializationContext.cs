namespace CYVEFEN.Common.Serialization
{
    /// <summary>
    /// Handed to every packet's Serialize and Deserialize. The packets so far read nothing from it.
    /// </summary>
    public interface ISerializationContext
    {
    }
}
