using System.Collections.Generic;
using CYVEFEN.LotView.Components;
using CYVEFEN.LotView.Model;

namespace CYVEFEN.LotView
{
    /// <summary>
    /// The changes to a blueprint since it was last drawn: the objects whose room, position or look changed.
    /// </summary>
    public class BlueprintChanges
    {
        public Blueprint Blueprint;
        public HashSet<ObjectComponent> ObjectChanges = new HashSet<ObjectComponent>();

        public BlueprintChanges(Blueprint blueprint)
        {
            Blueprint = blueprint;
        }

        public void RegisterObjectChange(ObjectComponent component)
        {
            ObjectChanges.Add(component);
        }
    }
}
