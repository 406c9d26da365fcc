/*
 * Checks the inventory packets' wire format on its own, without a server or client. Each
 * round-trip test writes a packet into an IoBuffer, flips it so the written bytes become readable,
 * reads them into a fresh packet and compares the fields. The response test also shows how null
 * strings come back. The last test hand-builds a buffer whose item count cannot fit in the bytes
 * behind it, and expects the read to throw InvalidDataException.
 */
using System.IO;
using CYVEFEN.Server.Protocol.Electron.Packets;
using Mina.Core.Buffer;
using Xunit;

namespace CYVEFEN.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void InventoryRequestRoundTrips()
        {
            var buffer = IoBuffer.Allocate(64);
            // 70000 is above 65535, so reading it back intact shows the slot is not cut down to 16
            // bits.
            new InventoryRequest { Type = InventoryRequestType.DISCARD_ITEM, Slot = 70000 }.Serialize(buffer, null);
            // Flip sets the limit to the end of what was written and moves the position back to
            // zero, so the read starts at the first written byte.
            buffer.Flip();
            Assert.Equal(5, buffer.Remaining);

            var read = new InventoryRequest();
            read.Deserialize(buffer, null);
            Assert.Equal(InventoryRequestType.DISCARD_ITEM, read.Type);
            Assert.Equal(70000u, read.Slot);
        }

        [Fact]
        public void InventoryResponseRoundTrips()
        {
            var item = new InventoryItem
            {
                Slot = 3, ItemID = "seed.tomato", Name = "Tomate größe", Description = new string('x', 300),
                IconText = null, IconColor = 0xFF8040C0, Quantity = 12, MaxStack = 99
            };
            var buffer = IoBuffer.Allocate(1024);
            new InventoryResponse { Type = InventoryResponseType.ITEMS, Items = new[] { item }, Message = null }.Serialize(buffer, null);
            buffer.Flip();

            var read = new InventoryResponse();
            read.Deserialize(buffer, null);
            // Nothing left over means the read took exactly the bytes the write produced.
            Assert.Equal(0, buffer.Remaining);
            Assert.True(read.Success);
            var got = Assert.Single(read.Items);
            // The null IconText comes back as an empty string, and the 300-character description
            // and the non-ASCII name come back whole.
            Assert.Equal(("seed.tomato", "Tomate größe", 300, "", 0xFF8040C0, 12u, 99u),
                (got.ItemID, got.Name, got.Description.Length, got.IconText, got.IconColor, got.Quantity, got.MaxStack));
            Assert.Equal("", read.Message);
        }

        [Fact]
        public void InventoryResponseRefusesImpossibleCount()
        {
            var buffer = IoBuffer.Allocate(64);
            buffer.Put((byte)InventoryResponseType.ITEMS);
            // A count of 1000 items with only 40 bytes behind it cannot be real data, so the read
            // is expected to refuse it.
            buffer.PutInt32(1000);
            buffer.Put(new byte[40]);
            buffer.Flip();

            Assert.Throws<InvalidDataException>(() => new InventoryResponse().Deserialize(buffer, null));
        }
    }
}
