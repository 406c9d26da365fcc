using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// An avatar's rights on this lot, its money and its chat colour and voice pitch.
    /// </summary>
    public class VMTSOAvatarState : VMPlatformState
    {
        /// <summary>The colours a player may be given at random for chat.</summary>
        public static readonly Color[] RandomColours =
        {
            new Color(255, 128, 128), new Color(128, 255, 128), new Color(128, 128, 255),
            new Color(255, 255, 128), new Color(255, 128, 255), new Color(128, 255, 255),
            new Color(255, 192, 128), new Color(192, 128, 255)
        };

        public VMTSOAvatarPermissions Permissions;
        public Color ChatColor = Color.White;
        public sbyte ChatTTSPitch;
    }
}
