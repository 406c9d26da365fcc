/*
 * Carries a player's chat colour and voice pitch, which Execute stores on the sending avatar's
 * state; fields travel in the order SerializeInto writes them and Deserialize reads them.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// A player's chat colour and voice pitch, kept on their avatar for everyone to see.
    /// </summary>
    public class VMNetChatParamCmd : VMNetCommandBodyAbstract
    {
        public Color Col;
        public sbyte Pitch;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            if (caller == null) return false;
            // Only red, green and blue are copied, so alpha from the sender is dropped.
            caller.TSOState.ChatColor = new Color(Col.R, Col.G, Col.B);
            // Pitch is clamped to -100..100, so a sent -128 is stored as -100.
            caller.TSOState.ChatTTSPitch = (sbyte)System.Math.Max(-100, System.Math.Min(100, (int)Pitch));
            return true;
        }

        /// <summary>
        /// Any avatar may send this, since Execute enforces the range.
        /// </summary>
        public override bool Verify(VM vm, VMAvatar caller)
        {
            return caller != null;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Col.PackedValue);
            writer.Write(Pitch);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Col = new Color { PackedValue = reader.ReadUInt32() };
            Pitch = reader.ReadSByte();
        }
    }
}
