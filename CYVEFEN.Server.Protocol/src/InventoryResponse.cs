/*
 * Defines the inventory reply with its item and enum types, and converts the reply to and from an
 * IoBuffer. The layout is the response kind, a signed 32-bit item count, the eight fields of each
 * item in a fixed order, and then a trailing message. Serialize and Deserialize must keep that
 * order matched field for field. Deserialize checks the count against the bytes still unread
 * before it allocates the array, and Serialize writes empty strings in place of nulls.
 */
using System;
using System.IO;
using CYVEFEN.Server.Protocol.Electron.Model;
using Mina.Core.Buffer;
using CYVEFEN.Common.Serialization;
using CYVEFEN.Common.Serialization.Primitives;

namespace CYVEFEN.Server.Protocol.Electron.Packets
{
    public class InventoryResponse : AbstractElectronPacket, IActionResponse
    {
        public InventoryResponseType Type;
        /// <summary>
        /// Starts as an empty array so that Serialize writes a count of zero when no items were
        /// assigned.
        /// </summary>
        public InventoryItem[] Items = new InventoryItem[0];
        public string Message = "";

        public bool Success
        {
            // Treats both ITEMS (byte 0) and SUCCESS as success, so any FAIL_ value returns false.
            get { return ((byte)Type == 0 || Type == InventoryResponseType.SUCCESS); }
        }

        /// <summary>
        /// Start Action Response Members
        /// </summary>

        public object OCode
        {
            get { return Type; }
        }
        /// <summary>
        /// End Action Response Members
        /// </summary>

        public override void Deserialize(IoBuffer input, ISerializationContext context)
        {
            this.Type = IoBufferUtils.GetEnum<InventoryResponseType>(input);

            var len = input.GetInt32();
            // every item carries at least four 32-bit fields
            if (len < 0 || len > input.Remaining / 16)
            {
                // Integer division sets the limit. With 40 bytes remaining it is 40 / 16 = 2, so a
                // count of 3 throws before any array is allocated. Negative counts throw as well.
                throw new InvalidDataException("Inventory item count out of range: " + len);
            }
            this.Items = new InventoryItem[len];

            for (var i=0; i<len; i++)
            {
                this.Items[i] = new InventoryItem
                {
                   Slot = IoBufferUtils.GetUInt32(input),
                   ItemID = IoBufferUtils.GetPascalString(input),
                   Name = IoBufferUtils.GetPascalVLCString(input),
                   Description = IoBufferUtils.GetPascalVLCString(input),
                   IconText = IoBufferUtils.GetPascalString(input),
                   IconColor = IoBufferUtils.GetUInt32(input),
                   Quantity = IoBufferUtils.GetUInt32(input),
                   MaxStack = IoBufferUtils.GetUInt32(input)
                };
            }

            // The message comes after all of the items, which is where Serialize writes it.
            this.Message = IoBufferUtils.GetPascalVLCString(input);
        }

        public override ElectronPacketType GetPacketType()
        {
            return ElectronPacketType.InventoryResponse;
        }

        public override void Serialize(IoBuffer output, ISerializationContext context)
        {
            IoBufferUtils.PutEnum<InventoryResponseType>(output, Type);

            // The count precedes the items so that the reader can size its array before reading
            // them.
            output.PutInt32(Items.Length);
            foreach (var elem in Items)
            {
                IoBufferUtils.PutUInt32(output, elem.Slot);
                // Each string field falls back to an empty string, so null fields are sent as
                // empty strings.
                IoBufferUtils.PutPascalString(output, elem.ItemID ?? String.Empty);
                IoBufferUtils.PutPascalVLCString(output, elem.Name ?? String.Empty);
                IoBufferUtils.PutPascalVLCString(output, elem.Description ?? String.Empty);
                IoBufferUtils.PutPascalString(output, elem.IconText ?? String.Empty);
                IoBufferUtils.PutUInt32(output, elem.IconColor);
                IoBufferUtils.PutUInt32(output, elem.Quantity);
                IoBufferUtils.PutUInt32(output, elem.MaxStack);
            }

            IoBufferUtils.PutPascalVLCString(output, Message ?? String.Empty);
        }
    }

    public class InventoryItem
    {
        public uint Slot;
        public string ItemID;
        public string Name;
        public string Description;
        public string IconText;
        public uint IconColor;
        public uint Quantity;
        public uint MaxStack;
    }

    public enum InventoryRequestType : byte
    {
        GET_ITEMS = 0x00,
        DISCARD_ITEM = 0x01
    }

    public enum InventoryResponseType : byte
    {
        /// <summary>
        /// Shares the value 0 with the default of the enum, and Success counts it as a successful
        /// reply.
        /// </summary>
        ITEMS = 0x00,

        SUCCESS = 0x01,
        FAIL_NOT_LOGGED_IN = 0x02,
        FAIL_BAD_SLOT = 0x03,
        FAIL_EMPTY_SLOT = 0x04,
        FAIL_UNKNOWN = 0xFF
    }
}
