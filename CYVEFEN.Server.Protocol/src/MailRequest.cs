using System;
using Mina.Core.Buffer;
using CYVEFEN.Common.Serialization;
using CYVEFEN.Common.Serialization.Primitives;

namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    /// <summary>
    /// Asks the city to do something with a letter (send it). Wire layout: request type byte, then the letter:
    /// Subject, Body, SenderName, Type, Subtype, SenderID, TargetID; Serialize and Deserialize keep this order.
    /// </summary>
    public class MailRequest : AbstractElectronPacket
    {
        public MailRequestType Type;
        public MessageItem Item = new MessageItem();

        public override void Deserialize(IoBuffer input, ISerializationContext context)
        {
            this.Type = IoBufferUtils.GetEnum<MailRequestType>(input);
            this.Item = new MessageItem
            {
                Subject = IoBufferUtils.GetPascalVLCString(input),
                Body = IoBufferUtils.GetPascalVLCString(input),
                SenderName = IoBufferUtils.GetPascalVLCString(input),
                Type = input.GetInt32(),
                Subtype = input.GetInt32(),
                SenderID = IoBufferUtils.GetUInt32(input),
                TargetID = IoBufferUtils.GetUInt32(input)
            };
        }

        public override ElectronPacketType GetPacketType()
        {
            return ElectronPacketType.MailRequest;
        }

        public override void Serialize(IoBuffer output, ISerializationContext context)
        {
            IoBufferUtils.PutEnum(output, Type);
            // Null strings go out as empty.
            IoBufferUtils.PutPascalVLCString(output, Item.Subject ?? String.Empty);
            IoBufferUtils.PutPascalVLCString(output, Item.Body ?? String.Empty);
            IoBufferUtils.PutPascalVLCString(output, Item.SenderName ?? String.Empty);
            output.PutInt32(Item.Type);
            output.PutInt32(Item.Subtype);
            IoBufferUtils.PutUInt32(output, Item.SenderID);
            IoBufferUtils.PutUInt32(output, Item.TargetID);
        }
    }
}
