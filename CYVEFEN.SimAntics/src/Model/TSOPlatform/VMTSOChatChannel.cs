using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// A chat channel of the lot (its "channel" lines in the lot file): its id (1 and up; 0 is the lot's own chat),
    /// name, description, the colour its lines are shown in, and whether text to speech reads it in the "channels"
    /// mode.
    /// </summary>
    public class VMTSOChatChannel
    {
        public byte ID;
        public string Name = "";
        public string Description = "";
        public Color TextColor = Color.White;
        public bool EnableTTS;
    }
}
