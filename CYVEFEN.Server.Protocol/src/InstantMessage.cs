using System;
using Mina.Core.Buffer;
using CYVEFEN.Common.Serialization;
using CYVEFEN.Common.Serialization.Primitives;

namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// A line from one avatar to another through the city server, or the city's answer about one (failed, received).
    /// AckID ties the answers to the line. Wire layout: sender type byte, From, To, message type byte, Message, AckID,
    /// Color, failure reason byte; Serialize and Deserialize keep this order.
    /// </summary>
    public class InstantMessage : AbstractElectronPacket
    {
        public UserReferenceType FromType;
        public uint From;
        public uint To;
        public InstantMessageType Type;
        public string Message = "";
        public string AckID = "";
        /// <summary>The sender's chat colour, as a packed colour.</summary>
        public uint Color;
        public InstantMessageFailureReason Reason;

        public override void Deserialize(IoBuffer input, ISerializationContext context)
        {
            this.FromType = IoBufferUtils.GetEnum<UserReferenceType>(input);
            this.From = IoBufferUtils.GetUInt32(input);
            this.To = IoBufferUtils.GetUInt32(input);
            this.Type = IoBufferUtils.GetEnum<InstantMessageType>(input);
            this.Message = IoBufferUtils.GetPascalVLCString(input);
            this.AckID = IoBufferUtils.GetPascalVLCString(input);
            this.Color = IoBufferUtils.GetUInt32(input);
            this.Reason = IoBufferUtils.GetEnum<InstantMessageFailureReason>(input);
        }

        public override ElectronPacketType GetPacketType()
        {
            return ElectronPacketType.InstantMessage;
        }

        public override void Serialize(IoBuffer output, ISerializationContext context)
        {
            IoBufferUtils.PutEnum(output, FromType);
            IoBufferUtils.PutUInt32(output, From);
            IoBufferUtils.PutUInt32(output, To);
            IoBufferUtils.PutEnum(output, Type);
            // Null strings go out as empty.
            IoBufferUtils.PutPascalVLCString(output, Message ?? String.Empty);
            IoBufferUtils.PutPascalVLCString(output, AckID ?? String.Empty);
            IoBufferUtils.PutUInt32(output, Color);
            IoBufferUtils.PutEnum(output, Reason);
        }
    }
}
