using CYVEFEN.Content;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// An object on the lot (anything that is not a sim).
    /// </summary>
    public class VMGameObject : VMEntity
    {
        /// <summary>The graphic the renderer last drew.</summary>
        public short DrawnGraphic = -1;

        public VMGameObject(GameObject obj) : base(obj)
        {
        }

        /// <summary>Takes the Graphic value into what the renderer shows.</summary>
        public void RefreshGraphic()
        {
            DrawnGraphic = GetValue(Model.VMStackObjectVariable.Graphic);
        }
    }
}
