namespace CYVEFEN.Content.Interfaces
{
    /// <summary>
    /// An object as the buy catalogue lists it.
    /// </summary>
    public struct ObjectCatalogItem
    {
        public uint GUID;
        public sbyte Category;
        public uint Price;
        public string Name;
    }
}
