/*
 * Checks the message framing and list-row packing that FuriousDecoder uses on the display link.
 * List rows are packed into fixed-width records, raw and compressed, and unpacked again. Their
 * layout comes from a GetListInfoMessageReceipt wrapped in FuriousItemDecoder. Messages travel as
 * a six-byte header, a two-byte type and a four-byte body length, followed by a protobuf body.
 * Replies built with Frame are fed to ProcessData split over two reads and joined in one, which
 * shows the decoder keeps partial input between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DalleVik.Portable.BluetoothFurious;
using DalleVik.Portable.Ivi.Dortabex.V2016;
using DalleVik.Portable.Models;
using ProtoBuf;
using Xunit;

namespace DalleVik.Tests.Portable.Services
{
    // The 2016 display (Furious) link: framed protobuf messages, and list rows packed in the layout the display reports.
    public class FuriousEncodingTests
    {
        /// <summary>
        /// Widths 4+4+2+4+8 give a 22-byte row, with fields at offsets 0, 4, 8, 10 and 14. The
        /// column names differ in case and spelling from the FuriousPOI properties, yet decoded
        /// rows still fill Latitude, Longitude and IconIndex.
        /// </summary>
        static FuriousItemDecoder PoiLayout() => new FuriousItemDecoder(new FuriousData.GetListInfoMessageReceipt
        {
            ListType = ListManagerType.WayPoints,
            ColumnData = new[]
            {
                new FuriousData.ColumnInfo { ColumnName = "LATITUDE", DataType = ListDataType.Float, ColumnWidth = 4 },
                new FuriousData.ColumnInfo { ColumnName = "Longitude", DataType = ListDataType.Float, ColumnWidth = 4 },
                new FuriousData.ColumnInfo { ColumnName = "Icon_Index", DataType = ListDataType.Integer16, ColumnWidth = 2 },
                new FuriousData.ColumnInfo { ColumnName = "Unknown", DataType = ListDataType.Integer32, ColumnWidth = 4 },
                new FuriousData.ColumnInfo { ColumnName = "Description", DataType = ListDataType.CharArray, ColumnWidth = 8 },
            },
        }, typeof(FuriousPOI));

        [Fact]
        public void Waypoint_rows_are_packed_in_the_display_layout_and_read_back()
        {
            var layout = PoiLayout();
            var pois = new[]
            {
                new FuriousPOI { Latitude = 44.5f, Longitude = -93.25f, IconIndex = 3, Description = "Trailhead parking" },
                new FuriousPOI { Latitude = -1f, Longitude = 2f, IconIndex = 0, Description = "Gas" },
            };
            var decoder = new FuriousDecoder();

            // Uncompressed output is the rows back to back, so two rows take 2 × 22 = 44 bytes.
            var raw = decoder.EncodeListRows(pois.ToList(), layout, compressed: false);

            Assert.Equal(22, layout.ItemSize);
            Assert.Equal(44, raw.Length);
            // These checks read with BitConverter, so they use the host's byte order.
            Assert.Equal(44.5f, BitConverter.ToSingle(raw, 0));
            Assert.Equal(-93.25f, BitConverter.ToSingle(raw, 4));
            Assert.Equal(3, BitConverter.ToInt16(raw, 8));
            // The Unknown column has no value to write and comes out as zero.
            Assert.Equal(0, BitConverter.ToInt32(raw, 10));
            // Text longer than its column is cut to the column's 8 bytes: "Trailhead parking"
            // becomes "Trailhea".
            Assert.Equal("Trailhea", Encoding.UTF8.GetString(raw, 14, 8));
            // Shorter text is padded with zero bytes; the second row's description starts at 22 +
            // 14 = 36.
            Assert.Equal(new byte[] { (byte)'G', (byte)'a', (byte)'s', 0, 0, 0, 0, 0 }, raw.Skip(22 + 14).Take(8));

            var packed = decoder.EncodeListRows(pois.ToList(), layout, compressed: true);
            // The caller supplies the row count, 2, together with the layout.
            var back = decoder.DecodeListRows<FuriousPOI>(packed, 2, layout, compressed: true);

            Assert.Equal(new float?[] { 44.5f, -1f }, back.Select(p => p.Latitude));
            Assert.Equal(new float?[] { -93.25f, 2f }, back.Select(p => p.Longitude));
            Assert.Equal(new[] { 3, 0 }, back.Select(p => p.IconIndex));
            // The read-back text is the truncated form, and the padding zeros after "Gas" are
            // dropped.
            Assert.Equal(new[] { "Trailhea", "Gas" }, back.Select(p => p.Description));
        }

        [Fact]
        public void A_compressed_list_larger_than_one_256KB_buffer_is_read_back_whole()
        {
            var layout = PoiLayout();
            // 12000 rows × 22 bytes = 264,000 bytes, more than 256 KB (262,144 bytes), so the data
            // cannot fit in one buffer of that size.
            var pois = Enumerable.Range(0, 12000).Select(i => new FuriousPOI { Latitude = i, Longitude = -93.25f, IconIndex = 3, Description = "Gas" }).ToList();
            var decoder = new FuriousDecoder();

            var back = decoder.DecodeListRows<FuriousPOI>(decoder.EncodeListRows(pois, layout, compressed: true), pois.Count, layout, compressed: true);

            // Only Latitude differs per row because it holds the index, so comparing it checks
            // that every row came back in order.
            Assert.Equal(pois.Select(p => p.Latitude), back.Select(p => p.Latitude));
        }

        [Fact]
        public void Requests_carry_type_and_length_and_a_reply_split_over_two_reads_is_decoded_once_whole()
        {
            var request = FuriousDecoder.MakeRequest(new FuriousData.GetListInfoMessage { ListType = ListManagerType.BuddyList });
            // The type sits in the first two bytes, low byte first, then a 32-bit body length at
            // offset 2; the body starts at offset 6.
            Assert.Equal((int)MessageTypes.GetListInfoMessage, request[0] | request[1] << 8);
            Assert.Equal(request.Length - 6, BitConverter.ToInt32(request, 2));
            Assert.Equal(ListManagerType.BuddyList, Serializer.Deserialize<FuriousData.GetListInfoMessage>(new MemoryStream(request, 6, request.Length - 6)).ListType);

            var reply = Frame(MessageTypes.GetListInfoMessageReceipt, new FuriousData.GetListInfoMessageReceipt { ListType = ListManagerType.WayPoints, MaxRows = 50 });
            var decoder = new FuriousDecoder();
            var data = new FuriousData();

            // Five bytes are fewer than the six-byte header, so nothing is decoded yet and the
            // bytes must be kept for the next call.
            Assert.Empty(decoder.ProcessData(reply.Take(5).ToArray(), ref data));
            var packets = decoder.ProcessData(reply.Skip(5).ToArray(), ref data);

            var packet = Assert.Single(packets);
            Assert.Equal(MessageTypes.GetListInfoMessageReceipt, packet.Type);
            // Length counts the whole frame, header included.
            Assert.Equal(reply.Length, packet.Length);
            var receipt = Assert.IsType<FuriousData.GetListInfoMessageReceipt>(packet.Argument);
            Assert.Equal(50, receipt.MaxRows);
            // An empty read returns nothing, which shows the frame was consumed and is not decoded
            // twice.
            Assert.Empty(decoder.ProcessData(new byte[0], ref data));
        }

        [Fact]
        public void Two_replies_that_arrive_in_one_read_are_both_decoded()
        {
            var listInfo = Frame(MessageTypes.GetListInfoMessageReceipt, new FuriousData.GetListInfoMessageReceipt { ListType = ListManagerType.WayPoints, MaxRows = 50 });
            var listData = Frame(MessageTypes.GetListDataMessageReceipt, new FuriousData.GetListDataMessageReceipt { RowCount = 0, ListVersion = 3, ListData = new byte[0] });
            var decoder = new FuriousDecoder();
            var data = new FuriousData();

            // Both frames arrive in one buffer and come back in arrival order.
            var packets = decoder.ProcessData(listInfo.Concat(listData).ToArray(), ref data);

            Assert.Equal(new[] { MessageTypes.GetListInfoMessageReceipt, MessageTypes.GetListDataMessageReceipt }, packets.Select(p => p.Type));
            Assert.Equal(3, Assert.IsType<FuriousData.GetListDataMessageReceipt>(packets[1].Argument).ListVersion);
            Assert.Empty(decoder.ProcessData(new byte[0], ref data));
        }

        /// <summary>A reply as the display sends it: its type, then the body's length, then the body.</summary>
        static byte[] Frame<T>(MessageTypes type, T receipt)
        {
            var body = new MemoryStream();
            Serializer.Serialize(body, receipt);
            // Only the low type byte is set and the high byte is zero, so this helper covers types
            // below 256; the length goes through BitConverter and so uses the host byte order.
            return new byte[] { (byte)type, 0 }.Concat(BitConverter.GetBytes((int)body.Length)).Concat(body.ToArray()).ToArray();
        }
    }
}
