namespace CYVEFEN.Common.DataService.Model
{
    /// <summary>
    /// A lot of the city as the data service holds it.
    /// </summary>
    public class Lot
    {
        public bool Lot_IsOnline { get; set; }
    }
}
