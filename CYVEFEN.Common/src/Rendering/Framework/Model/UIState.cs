namespace CYVEFEN.Common.Rendering.Framework.Model
{
    /// <summary>
    /// The UI's state shared through UpdateState: the one tooltip, which the screen draws on top of everything.
    /// </summary>
    public class UIState
    {
        public TooltipProperties TooltipProperties = new TooltipProperties();
        public string Tooltip;
    }
}
