using System.Collections.Generic;
using CYVEFEN.LotView.Model;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// The tiles of one placed object. A single-tile object is a group of one whose base object
    /// is itself.
    /// </summary>
    public class VMMultitileGroup
    {
        public List<VMEntity> Objects = new List<VMEntity>();
        public int Price;
        public int InitialPrice;
        public string Name = "";

        public VMEntity BaseObject
        {
            get { return Objects.Count > 0 ? Objects[0] : null; }
        }

        public void AddObject(VMEntity obj)
        {
            Objects.Add(obj);
            obj.MultitileGroup = this;
        }

        /// <summary>The tile that leads the group's interactions.</summary>
        public VMEntity GetInteractionGroupLeader(VMEntity obj)
        {
            return BaseObject ?? obj;
        }

        public void Delete(VMContext context)
        {
            foreach (var o in Objects.ToArray()) o.Delete(false, context);
        }

        /// <summary>Shows the group at a world position without moving it in the simulation.</summary>
        public void SetVisualPosition(Vector3 pos, Direction dir, VMContext context)
        {
            foreach (var o in Objects)
            {
                if (o.WorldUI != null) o.WorldUI.Position = pos;
                o.Direction = dir;
            }
        }
    }
}
