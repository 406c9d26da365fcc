namespace CYVEFEN.Client.UI.Model
{
    /// <summary>
    /// The sound events the interface plays through HITVM.PlaySoundEvent.
    /// </summary>
    public static class UISounds
    {
        public const string Click = "ui_click";
        public const string BuildDragToolDown = "ui_buildtool_down";
        public const string BuildDragToolUp = "ui_buildtool_up";
        public const string BuildDragToolPlace = "ui_buildtool_place";
        public const string Error = "ui_error";
    }
}
