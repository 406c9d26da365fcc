// Stands in for the 3D avatar renderer's skeleton (Vitaboy Skeleton), a host that is not rebuilt here: the joints of
// the plain figure that the stand-in draws, in a standing pose, about 5.9 world units tall (two thirds of a wall).
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// An avatar's joints by name.
    /// </summary>
    public class Skeleton
    {
        public List<Bone> Bones = new List<Bone>();

        /// <summary>The standing adult: name, parent and place of each joint.</summary>
        public static Skeleton Adult()
        {
            var s = new Skeleton();
            s.Add("ROOT", null, 0f, 0f);
            s.Add("PELVIS", "ROOT", 0f, 3.0f);
            s.Add("SPINE", "PELVIS", 0f, 3.6f);
            s.Add("SPINE1", "SPINE", 0f, 4.3f);
            s.Add("NECK", "SPINE1", 0f, 4.9f);
            s.Add("HEAD", "NECK", 0f, 5.2f);
            foreach (var side in new[] { "L", "R" })
            {
                float x = side == "L" ? 1f : -1f;
                s.Add(side + "_UPPERARM", "SPINE1", 0.6f * x, 4.65f);
                s.Add(side + "_FOREARM", side + "_UPPERARM", 0.68f * x, 3.85f);
                s.Add(side + "_HAND", side + "_FOREARM", 0.72f * x, 3.15f);
                s.Add(side + "_THIGH", "PELVIS", 0.25f * x, 2.95f);
                s.Add(side + "_CALF", side + "_THIGH", 0.25f * x, 1.6f);
                s.Add(side + "_FOOT", side + "_CALF", 0.25f * x, 0.22f);
            }
            return s;
        }

        private void Add(string name, string parent, float x, float y)
        {
            Bones.Add(new Bone { Name = name, ParentName = parent, AbsolutePosition = new Vector3(x, y, 0f) });
        }

        /// <summary>The joint of this name, or null.</summary>
        public Bone GetBone(string name)
        {
            foreach (var b in Bones)
                if (b.Name == name) return b;
            return null;
        }
    }
}
