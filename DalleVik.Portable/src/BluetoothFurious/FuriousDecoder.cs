/*
 * Frames and unframes protocol-buffer messages sent over a byte stream, and packs list rows into
 * fixed-size records. Each frame starts with a six-byte header: a two-byte little-endian message
 * type, then a four-byte little-endian payload length, followed by the serialized body.
 * ProcessData appends incoming bytes to a reusable receive buffer and calls TryGetPacket
 * repeatedly to decode each complete frame. It then shifts any leftover partial frame to the front
 * of the buffer. List-info receipts are cached by list type, and device-info receipts are copied
 * into the caller's FuriousData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Splat;
using ProtoBuf;
using DalleVik.Portable.Ivi.Dortabex.V2016;
using static DalleVik.Portable.Ivi.Dortabex.V2016.FuriousData;

namespace DalleVik.Portable.BluetoothFurious
{
	public class FuriousDecoder : IEnableLogger
    {
        /// <summary>
        /// A 1 MiB receive buffer; bytes from index 0 up to bufferCursor have arrived but have not
        /// yet been consumed as packets.
        /// </summary>
        private byte[] buffer;
        private int bufferCursor;
        /// <summary>
        /// Holds the latest list-info receipt for each list type; a later receipt for the same type
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<ListManagerType, GetListInfoMessageReceipt> schemas;

        public FuriousDecoder()
        {
            this.buffer = new byte[1048576];
            this.bufferCursor = 0;
            this.schemas = new Dictionary<ListManagerType, GetListInfoMessageReceipt>();
        }

        public static byte[] MakeRequest<T>(T argument) where T : IFuriousRequest
		{
			using (Stream ms = new MemoryStream())
			{
				Serializer.Serialize(ms, argument);

				// The stream starts empty, so its position after serializing equals the payload
				// length.
				int length = (int)ms.Position, messageType = (int)argument.MessageType;
				// Rewinds the stream so the Read below copies the payload from its first byte.
				ms.Seek(0, SeekOrigin.Begin);
				// Example: a 10-byte payload of message type 3 gives the header 03 00 0A 00 00 00
				// and a 16-byte result.
				byte[] buffer = new byte[length + 6];
				buffer[0] = (byte)((messageType >> 0) & 0xFF);
				buffer[1] = (byte)((messageType >> 8) & 0xFF);
				buffer[2] = (byte)((length >> 0) & 0xFF);
				buffer[3] = (byte)((length >> 8) & 0xFF);
				buffer[4] = (byte)((length >> 16) & 0xFF);
				buffer[5] = (byte)((length >> 24) & 0xFF);
				ms.Read(buffer, 6, length);
				return buffer;
			}
		}

		public FuriousPacket[] ProcessData(byte[] raw, ref FuriousData furiousData)
        {
            // If raw does not fit after the buffered bytes, the buffered partial data is dropped
            // to make room. A chunk larger than the whole buffer is also discarded and yields no
            // packets.
            if (raw.Length > this.buffer.Length - this.bufferCursor)
            {
                this.Log().Warn("Receive buffer overflow, discarding " + this.bufferCursor + " buffered bytes");
                this.bufferCursor = 0;
                if (raw.Length > this.buffer.Length)
                {
                    return new FuriousPacket[0];
                }
            }

            raw.CopyTo(this.buffer, this.bufferCursor);
            this.bufferCursor += raw.Length;

            int start = 0;

            FuriousPacket packet;
            // Every complete packet buffered is decoded; a partial one stays until the next call
            // appends more bytes.
            var packets = new List<FuriousPacket>();
            while(this.TryGetPacket(start, ref furiousData, out packet))
            {
                // Packet length includes the six header bytes, so start now points at the next
                // frame.
                start += packet.Length;
                packets.Add(packet);
            }

            // Move the buffer down
            for (int i = start; i < this.bufferCursor; i++)
            {
                this.buffer[i - start] = this.buffer[i];
            }
            // Example: with 100 bytes buffered and two packets totalling 80 bytes consumed, the
            // remaining 20 bytes move to indexes 0 to 19 and the cursor becomes 20.
            this.bufferCursor -= start;
            return packets.ToArray();
        }

		public byte[] EncodeListRows<T>(IList<T> items, FuriousItemDecoder itemDecoder, bool compressed) where T : new()
        {
            // Records are stored back to back with an ItemSize stride, so item i starts at byte
            // ItemSize * i.
            var itemsData = new byte[itemDecoder.ItemSize * items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                T item = items[i];
                itemDecoder.EncodeItem(item, itemsData, itemDecoder.ItemSize * i);
                items[i] = item;
            }

            if (compressed)
            {
				return Zip.Deflate(itemsData);
            }
            else
            {
                return itemsData;
            }
        }

        public T[] DecodeListRows<T>(byte[] data, int count, FuriousItemDecoder itemDecoder, bool compressed) where T : new()
        {
            byte[] itemsData = data;
            // With a count of zero no rows are read, so the data is not inflated.
            if (compressed && count > 0)
            {
				itemsData = Zip.Inflate(data);
            }

            var items = new T[count];
            for (int i = 0; i < count; i++)
            {
                T item = itemDecoder.DecodeItem<T>(itemsData, itemDecoder.ItemSize * i);
                items[i] = item;
            }

            return items;
        }

        private bool TryGetPacket(int start, ref FuriousData furiousData, out FuriousPacket packet)
        {
            packet = null;
            int remainingSize = this.bufferCursor - start;
            // Fewer than six bytes cannot hold a header, so the caller waits for more data.
            if (remainingSize < 6) return false;

			MessageTypes messageType = (MessageTypes)((this.buffer[start + 0] << 0) | (this.buffer[start + 1] << 8));
            int length = (this.buffer[start + 2] << 0) | (this.buffer[start + 3] << 8) | (this.buffer[start + 4] << 16) | (this.buffer[start + 5] << 24);

            // For an impossible length, bufferCursor is set to start. This drops this frame and
            // everything after it, while ProcessData keeps the packets decoded before it.
            if (length < 0 || length > this.buffer.Length - 6)
            {
                this.Log().Warn("Invalid message length:" + length);
                this.bufferCursor = start;
                return false;
            }

            // The header is complete but the body has not fully arrived yet.
            if (length > (remainingSize - 6)) return false;

            object argument = null;

            // The payload is copied into its own stream so that deserialization sees exactly
            // length bytes.
            using (Stream stream = new MemoryStream(length)) 
            {
                stream.Write(buffer, start + 6, length);
                stream.Flush();
                stream.Seek(0, SeekOrigin.Begin);

                switch (messageType)
                {
					case MessageTypes.GetDeviceInfoMessageReceipt:
                        GetDeviceInfoMessageReceipt deviceInfo = Serializer.Deserialize<FuriousData.GetDeviceInfoMessageReceipt>(stream);
                        furiousData.DeviceInfo = deviceInfo;
                        argument = deviceInfo;
						break;
                    case MessageTypes.GetListInfoMessageReceipt:
                        GetListInfoMessageReceipt listInfo = Serializer.Deserialize<FuriousData.GetListInfoMessageReceipt>(stream);
                        argument = listInfo;
                        schemas[listInfo.ListType.Value] = listInfo;
				        break;
		            case MessageTypes.GetVariableMessageReceipt:
                        argument = Serializer.Deserialize<FuriousData.GetVariableMessageReceipt>(stream);
			            break;
                    case MessageTypes.SetVariableMessageReceipt:
                        argument = Serializer.Deserialize<FuriousData.SetVariableMessageReceipt>(stream);
                        break;
                    case MessageTypes.GetListDataMessageReceipt:
                        argument = Serializer.Deserialize<FuriousData.GetListDataMessageReceipt>(stream);
                        break;
                    case MessageTypes.SetListDataMessageReceipt:
                        argument = Serializer.Deserialize<FuriousData.SetListDataMessageReceipt>(stream);
                        break;
                    // An unknown type still produces a packet with a null Argument, and its bytes
                    // are consumed so decoding continues past it.
                    default:
                        this.Log().Warn("Unrecognized message type:" + messageType + "(" + (int)messageType + ")");
                        break;
                }
            }

            packet = new FuriousPacket();
            packet.Argument = argument;
            packet.Type = messageType;
            packet.Length = length + 6;

            return true;
        }
    }
}
