// Stands in for the lot renderer's zoom levels (WorldZoom), a host that is not rebuilt here.
namespace CYVEFEN.LotView
{
    /// <summary>
    /// How close the lot's camera is: the number is the pixels a world unit covers, over 20.
    /// </summary>
    public enum WorldZoom
    {
        Far = 2,
        Medium = 4,
        Near = 8
    }
}
