/*
 * Turns a raw Bluetooth byte stream into framed packets and decodes each packet's readings into a
 * shared LinkData object. ProcessData keeps unconsumed bytes in an instance buffer across calls,
 * so one decoder should be used per stream. When an end marker arrives it searches the buffer for
 * a frame whose length, end marker and checksum all agree. Each frame found is handed to
 * ProcessPacket, which selects fields by data ID and reads them with big-endian helpers that map
 * sentinel values to null. The static hex helpers convert packets to and from space-separated
 * text, and FixCrc lets a caller build a frame that passes the checksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.BluetoothLink
{
    public class LinkDecoder : IEnableLogger
    {
        private const byte PacketStart = 0xb0;
        private const byte PacketEnd = 0xeb;
        private const int BasePacketLength = 5;

        #region LinkBinary Functions

        /// <summary>
        /// Writes each byte as two uppercase hex digits with single spaces between them, e.g.
        /// {0xB0, 0x01} gives "B0 01"; null or empty input gives "".
        /// </summary>
        public static string Bin2Hex(byte[] data)
        {
            var result = new StringBuilder();
            if (data != null)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (i != 0)
                        result.Append(" ");
                    result.Append(data[i].ToString("X2"));
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Expects tokens separated by exactly one space; any token that is not valid hex raises
        /// FormatException quoting the whole input, and the cast keeps only the low byte, so "1FF"
        /// becomes 0xFF.
        /// </summary>
        public static byte[] Hex2Bin(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return new byte[0];
            
            var components = hex.Split(' ');
            var results = new byte[components.Length];
            for (int i = 0; i < components.Length; i++)
            {
                try
                {
                    results[i] = (byte)Convert.ToInt32(components[i], 16);
                }
                catch
                {
                    throw new FormatException("Could not convert hex to binary: \"" + hex + "\"");
                }

            }

            return results;
        }

        /// <summary>
        /// Writes into the second-to-last byte, where the checksum sits in a frame, the negated sum
        /// of all bytes before it. Once that is set, TryGetPacket's check over start marker through
        /// checksum comes to zero. The array is changed in place and returned.
        /// </summary>
        public static byte[] FixCrc(byte[] data)
        {
            if (data.Length < 2)
                return data;

            var crc = GetCrc(data, 0, data.Length - 2);
            data[data.Length - 2] = crc;

            return data;
        }

        #endregion

        public LinkDecoder()
        {
            buffer = new List<byte>();
        }

        /// <summary>
        /// Each frame is length byte + 5 bytes: start 0xB0, type, length, source, a two-byte data
        /// ID and values, checksum, end 0xEB. The status object is updated in place; the array
        /// returned holds every frame found in this call, in order.
        /// </summary>
        public byte[][] ProcessData(byte[] data, ref LinkData status)
        {
            var results = new List<byte[]>();

            var pos = 0;
            for (var i = 0; i < data.Length; i++)
            {
                // Bytes accumulate across calls, so a frame split over several reads is still put
                // together once its last byte arrives.
                buffer.Add(data[i]);

                //will only try to process full packet
                if (data[i] == PacketEnd)
                {
                    // Every offset is tried as a possible frame start, which lets the scan step
                    // past noise or a 0xEB that falls inside a payload.
                    for (int j = 0; j + BasePacketLength < buffer.Count; j++)
                    {
                        byte[] packet;
                        if (TryGetPacket(buffer, j, out packet))
                        {
                            ProcessPacket(packet, status);
                            pos += buffer.Count - j;
                            results.Add(packet);
                            // Clearing drops the decoded frame together with any stray bytes that
                            // came before it.
                            buffer.Clear();
                        }
                    }
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Indexed by the top two bits of a trouble code.
        /// </summary>
        private static readonly char[] TroubleCodeTypes = { 'P', 'C', 'B', 'U' };

        #region Private/Protected Methods

        /// <summary>
        /// Returns the negated byte sum modulo 256, e.g. B0 01 gives -0xB1 &amp; 0xFF = 0x4F;
        /// summing a range that already includes its matching checksum gives 0.
        /// </summary>
        private static byte GetCrc(IList<byte> data, int start, int length)
        {
            int crc = 0;
            for (var i = start; i < start + length; ++i)
            {
                crc -= data[i];
            }
            return (byte)(crc & 0xff);
        }

        /// <summary>
        /// Succeeds only if the start marker is at the offset, the length byte places 0xEB exactly
        /// at the frame end inside the buffer, and the checksum closes to zero. On success the
        /// packet is copied out of the buffer.
        /// </summary>
        private static bool TryGetPacket(IList<byte> rawStream, int start, out byte[] packet)
        {
            packet = null;
            if (start < 0 || start + BasePacketLength > rawStream.Count)
                return false;

            if (rawStream[start] != PacketStart)
                return false;

            var dataLen = rawStream[start + 2];
            var packetLen = dataLen + BasePacketLength;
            if (start + packetLen > rawStream.Count || rawStream[start + packetLen - 1] != PacketEnd)
            {
                return false;
            }

            var crc = GetCrc(rawStream, start, packetLen - 1);
            if (crc != 0)
            {
                return false;
            }

            packet = new byte[packetLen];
            for (int i = 0; i < packetLen; i++)
            {
                packet[i] = rawStream[start + i];
            }

            return true;
        }

        private static bool HasBytes(byte[] message, int start, int count)
        {
            return start >= 0 && start + count <= message.Length;
        }

        private static int? ReadInt8(byte[] message, int start)
        {
            if (!HasBytes(message, start, 1))
                return null;

            var value = message[start];
            // Zero is treated as "no value", so a reading of 0 comes back as null.
            return value == 0 ? null : (int?)value;
        }

        private static int? SignedInt8(int? unsigned)
        {
            // Two's complement of one byte, e.g. 200 becomes -56; null passes through.
            return unsigned >= 128 ? unsigned - 256 : unsigned;
        }


        /// <summary>
        /// Big-endian with no bounds check, so the caller must make sure both bytes exist.
        /// </summary>
        private static int ReadRawInt16(byte[] message, int start)
        {
            return message[start] << 8 | message[start + 1];
        }

        /// <summary>
        /// Signed big-endian 16-bit read: 0x8000 means "not available" and gives null, and higher
        /// raw values are shifted to negatives, e.g. 0xFFFF gives -1.
        /// </summary>
        private static int? ReadInt16(byte[] message, int start)
        {
            if (!HasBytes(message, start, 2))
                return null;

            var value = ReadRawInt16(message, start);
            if (value == 0x8000)
                return null;

            if (value > 0x8000)
            {
                value -= 0x10000;
            }
            return value;
        }

        private static int? ReadInt32(byte[] message, int start)
        {
            if (!HasBytes(message, start, 4))
                return null;

            // The shifts wrap into a signed int, so 0x80000000 equals int.MinValue, which serves
            // as the null sentinel.
            var value = message[start] << 24 | message[start + 1] << 16 | message[start + 2] << 8 | message[start + 3];
            return value == int.MinValue ? null : (int?)value;
        }

        private static float? ReadFloat(byte[] message, int start)
        {
            if (!HasBytes(message, start, 4))
                return null;

            float value;
            // The wire order is big-endian, so on little-endian hosts the four bytes are reversed
            // before conversion; negative infinity is the null sentinel.
            if (BitConverter.IsLittleEndian)
            {
                var reverse = new byte[] { message[start + 3], message[start + 2], message[start + 1], message[start] };
                value = BitConverter.ToSingle(reverse, 0);
            }
            else
            {
                value = BitConverter.ToSingle(message, start);
            }
            return float.IsNegativeInfinity(value) ? null : (float?)value;
        }

        private static char? ReadChar(byte[] message, int start)
        {
            if (!HasBytes(message, start, 1))
                return null;

            var value = message[start];
            return value == 0 ? null : (char?)((char)value);
        }

        /// <summary>
        /// Bits 15–14 pick the letter, bits 13–12 the digit, and the low 12 bits give three hex
        /// digits, e.g. 0x4123 gives "C0123".
        /// </summary>
        private static string ReadTroubleCode(byte[] message, int start)
        {
            var value = ReadRawInt16(message, start);
            var type = (value >> 14) & 0x03;
            var typeCode = TroubleCodeTypes[type];
            var number = (value >> 12) & 0x03;
            var code = (value & 0xFFF).ToString("X3");

            return $"{typeCode}{number}{code}";
        }

        /// <summary>
        /// Only 0x01 and 0x00 count as booleans; any other byte gives null.
        /// </summary>
        private static bool? ReadBool(byte[] message, int start)
        {
            if (!HasBytes(message, start, 1))
                return null;

            var value = message[start];

            if (value == 0x01) return true;
            if (value == 0x00) return false;
            return null;

        }

        private void ProcessPacket(byte[] packet, LinkData status)
        {
            // Frames too short to hold a data ID are skipped and nothing in status changes.
            if (!HasBytes(packet, 4, 2))
                return;

            // This is the length byte rather than the frame length; it counts the two data ID
            // bytes and the value bytes plus one, so value bytes = packetLen - 3.
            var packetLen = packet[2];
            var source = packet[3];
            var type = packet[1];
            var dataId = ReadRawInt16(packet, 4);

            // Keyed by source in the upper bits and data ID in the lower 16, e.g. source 1 and ID
            // 0xF004 give 0x1F004, so each source keeps its own latest frame per ID.
            status.DataIdToMessageHexString[source << 16 | dataId] = Bin2Hex(packet);
            status.TotalBytes += packet.Length;
            
            switch (dataId)
            {
                case 61444: // Engine RPM
                    status.Rpm = LinkDecoder.ReadInt16(packet, 6);
                    status.EngineLoad = LinkDecoder.ReadInt16(packet, 8);
                    break;
                case 61445: // Shifter Position
                    status.Gear = LinkDecoder.ReadChar(packet, 6);
                    break;
                case 65132: // Forward-Reverse-Park
                    status.EngineDirection = LinkDecoder.ReadChar(packet, 6);
                    break;
                case 65253:
                    status.EngineHours = LinkDecoder.ReadFloat(packet, 6);
                    break;
                case 65265: // Vehicle Speed
                    status.VehicleSpeed = LinkDecoder.ReadInt16(packet, 6);
                    status.BrakeSwitch = LinkDecoder.ReadBool(packet, 8);
                    break;
                case 65266: // Throttle Position
                    status.ThrottlePosition = LinkDecoder.ReadInt16(packet, 6);
                    status.FuelRate = LinkDecoder.ReadFloat(packet, 8);
                    status.AverageEconomy = LinkDecoder.ReadInt16(packet, 12);
                    break;
                case 65276: // Fuel Level
                    status.FuelLevel = LinkDecoder.ReadInt16(packet, 6);
                    break;
                case 65382:
                    status.RpmSnow = LinkDecoder.ReadInt16(packet, 6);
                    status.ThrottleRelease = LinkDecoder.ReadBool(packet, 8);
                    break;
                case 65383: // Input Torque
                    status.EpsInputTorque = LinkDecoder.ReadFloat(packet, 6);
                    break;
                case 65515: // Pedal Position
                    status.PedalPosition = LinkDecoder.ReadInt16(packet, 6);
                    break;
                case 65217:
                    status.Odometer = LinkDecoder.ReadInt32(packet, 6);
                    break;
                case 65524:
                    status.AllWheelDrive = LinkDecoder.ReadBool(packet, 6);
                    status.Turf = LinkDecoder.ReadBool(packet, 7);
                    status.ActiveDescent = LinkDecoder.ReadBool(packet, 8);
                    break;
                case 65534:
                    status.EngineTemp = LinkDecoder.ReadInt16(packet, 6);
                    status.AirIntakeTemp = LinkDecoder.ReadInt16(packet, 8);
                    // VehicleSpeed is set by this ID as well as by 65265, so whichever arrives
                    // last wins.
                    status.VehicleSpeed = LinkDecoder.ReadInt16(packet, 10);
                    status.Barometer = LinkDecoder.ReadFloat(packet, 12);
                    break;
                case 65535:
                    status.BatteryVoltage = LinkDecoder.ReadFloat(packet, 6);
                    break;
                case 65289: // GEM: Temperature
                    status.GemControllerTemp = LinkDecoder.ReadInt16(packet, 6);
                    status.GemMotorTemp = LinkDecoder.ReadInt16(packet, 8);
                    break;
                case 65294: // GEM: Battery Power Input
                    status.GemBatteryCurrent = LinkDecoder.ReadFloat(packet, 6);
                    status.GemBatteryVoltage = LinkDecoder.ReadFloat(packet, 10);
                    // Lifted float arithmetic makes the power null when either reading is null;
                    // otherwise it is the product scaled by a thousandth, e.g. 48 × 100 gives 4.8.
                    status.GemPower = status.GemBatteryVoltage * status.GemBatteryCurrent * 0.001f;
                    break;
                case 65295: // GEM: Battery Internal State
                    status.GemStateOfCharge = LinkDecoder.ReadInt16(packet, 6);
                    status.GemBatteryCapacity = LinkDecoder.ReadInt16(packet, 8);
                    break;
                case 65296: // GEM: State Of Health
                    status.GemStateOfHealth = LinkDecoder.ReadInt16(packet, 6);
                    break;
                case 65298: // GEM: Charge Status
                    var value = LinkDecoder.ReadInt16(packet, 6);
                    // ReadInt16 returns 0 as a number, not null, so 0 maps to false and 1 to true;
                    // every other value, or a missing one, maps to null.
                    status.GemChargeStatus = value == 1 ? (bool?)true : (value == 0 ? (bool?)false : null);
                    break;
                case 65300: // GEM: Vehicle Efficiency and Range
                    status.GemEfficiency = LinkDecoder.ReadFloat(packet, 6);
                    status.GemRange = LinkDecoder.ReadFloat(packet, 10);
                    break;
                case 65301: // GEM: Reference Time
                    status.GemChargeTime = LinkDecoder.ReadInt16(packet, 6);
                    status.GemEnergyUsed = LinkDecoder.ReadFloat(packet, 8);
                    break;
                case 65226: // Diagnostic Trouble Codes
                case 65227:
                    // Each record takes three value bytes, a two-byte code followed by a one-byte
                    // count, e.g. length byte 9 gives 6 value bytes and two records.
                    var count = (packetLen - 3) / 3;
                    for (int i = 0; i < count; i++)
                    {
                        
                        var code = LinkDecoder.ReadTroubleCode(packet, 6 + i * 3);
                        var occurrences = LinkDecoder.ReadInt8(packet, 8 + i * 3);

                        // ReadInt8 gives null for a zero count as well as for missing bytes, so
                        // records with no occurrences never reach the list.
                        if (occurrences == null)
                        {
                            continue;
                        }

                        if (occurrences > 0)
                        {
                            var occurrenceCount = occurrences.Value;
                            // Codes are matched by their text, so a repeated code updates the
                            // existing entry, and TroubleCodeChanges goes up only when an entry is
                            // added or its count changes.
                            var troubleCode = status.TroubleCodes.FirstOrDefault(t => t.Code == code);
                            if (troubleCode == null)
                            {
                                troubleCode = new LinkTroubleCode(code, occurrenceCount);
                                status.TroubleCodes.Add(troubleCode);
                                status.TroubleCodeChanges++;
                            }
                            else if (troubleCode.Occurrences != occurrenceCount)
                            {
                                troubleCode.Occurrences = occurrenceCount;
                                status.TroubleCodeChanges++;
                            }
                        }
                    }
                    break;
                case 65242: //ECU Information
                    // Only ECU information from source 0 is parsed; other sources are recorded in
                    // the hex map only.
                    if (source == 0)
                    {
                        // The value bytes are read as UTF-8 text and trailing NUL padding is
                        // trimmed before the fields are split.
                        var message = Encoding.UTF8.GetString(packet, 6, Math.Max(0, packetLen - 3)).Trim('\0');
                        status.EcuInfo = ParseEcuInfo(message);
                        this.Log().Info(status.EcuInfo.ToString());
                    }
                    break;
                case 0:
                    // ID 0 with type 0x6E carries a JSON header; empty text or "N/A" leaves
                    // Version unchanged, and JSON that cannot be parsed sets it to "0.0.0".
                    if (type == 0x6E)
                    {
                        var message = Encoding.UTF8.GetString(packet, 6, Math.Max(0, packetLen - 3)).Trim('\0');
                        try
                        {
                            if (!string.IsNullOrEmpty(message) && message != "N/A")
                            {
                                var header = JsonConvert.DeserializeObject<BluetoothHeader>(message);
                                status.Version = header.Version;
                            }

                        }
                        catch (Exception)
                        {
                            status.Version = "0.0.0";
                        }
                        break;
                    }
                    break;
                default:
                    this.Log().Info("Unrecognized ID: 0x" + dataId.ToString("X4"));
                    break;
            }
        }

        class BluetoothHeader
        {
            public string Version { get; set; }
        }

        /// <summary>
        /// Fields are separated by '*'; element 0 is ignored and elements 1–9 fill the properties
        /// in order.
        /// </summary>
        private LinkData.EcuData ParseEcuInfo(string message)
        {
            var components = message.Split('*');
            var ecu = new LinkData.EcuData
            {
                Model = ParseEcuField(components, 1),
                VendorPart = ParseEcuField(components, 2),
                EcuSerial = ParseEcuField(components, 3),
                Vin = ParseEcuField(components, 4),
                HardwarePart = ParseEcuField(components, 5),
                EcuPart = ParseEcuField(components, 6),
                ProgramVersion = ParseEcuField(components, 7),
                SoftwareVersion = ParseEcuField(components, 8),
                SoftwarePart = ParseEcuField(components, 9),
            };

            return ecu;
        }

        /// <summary>
        /// An index past the end gives null; otherwise the field is trimmed and any embedded NUL
        /// characters are removed.
        /// </summary>
        private string ParseEcuField(string[] fields, int index)
        {
            if (index >= fields.Length)
            {
                return null;
            }

            return fields[index].Trim().Replace("\0", String.Empty);
        }

        #endregion

        #region Protected/Private Fields

        /// <summary>
        /// Bytes received but not yet consumed as part of a decoded frame.
        /// </summary>
        private List<byte> buffer;

        #endregion
    }
}
