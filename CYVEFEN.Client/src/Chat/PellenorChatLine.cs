using CYVEFEN.SimAntics.NetPlay.Model;

namespace CYVEFEN.Client.UI.Panels.Chat
{
    /// <summary>One row of the chat, exactly as it should be drawn</summary>
    public class PellenorChatLine
    {
        public long Serial;
        public int Kind;

        public VMChatEvent Evt;
        public uint UID;
        /// <summary>Something you said</summary>
        public bool Out;

        /// <summary>
        /// Name, Text and Stamp start empty rather than null, and Col starts light grey, for a line
        /// built without them.
        /// </summary>
        public string Name = "";
        public Microsoft.Xna.Framework.Color Col = Microsoft.Xna.Framework.Color.LightGray;
        public string Text = "";
        public string Stamp = "";
    }
}
