/*
 * Converts between list item objects and fixed-width byte rows. The constructor matches each
 * column of the receipt to one public readable-and-writable property or public field by a
 * normalized name, and does this only once. EncodeItem and DecodeItem then just walk the columns
 * by index with a running offset. Both methods skip a column that has no matched member or an
 * unknown data type, leaving those bytes or members untouched. ItemSize is the row stride a caller
 * uses to step through a buffer that holds several rows.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using DalleVik.Portable.Ivi.Dortabex.V2016;

namespace DalleVik.Portable.BluetoothFurious
{
    /// <summary>
    /// Packs list rows in the layout the device gives for a list: the columns in order, each ColumnWidth bytes,
    /// numbers little-endian, text zero-padded. A column is matched to the item's property or field of the same
    /// name (case and underscores ignored); an unmatched column stays zero.
    /// </summary>
    public class FuriousItemDecoder
    {
        private readonly FuriousData.ColumnInfo[] columns;
        /// <summary>
        /// Parallel to columns: members[i] is the member matched to columns[i], or null when no
        /// name matches.
        /// </summary>
        private readonly MemberInfo[] members;

        public FuriousItemDecoder(FuriousData.GetListInfoMessageReceipt receipt, Type itemType)
        {
            Receipt = receipt;
            // A receipt without column data gives zero columns, so ItemSize is 0 and both methods
            // do nothing for a row.
            columns = receipt.ColumnData ?? new FuriousData.ColumnInfo[0];
            // Properties come before fields here, so when a property and a field share a
            // normalized name, FirstOrDefault picks the property.
            var candidates = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).Cast<MemberInfo>()
                .Concat(itemType.GetFields(BindingFlags.Public | BindingFlags.Instance)).ToArray();
            members = columns.Select(c => candidates.FirstOrDefault(m => Key(m.Name) == Key(c.ColumnName))).ToArray();
            // Null widths count as 0. Example: columns of widths 4, 2 and 16 give ItemSize 22,
            // which is the offset of the next row.
            ItemSize = columns.Sum(c => c.ColumnWidth ?? 0);
        }

        public FuriousData.GetListInfoMessageReceipt Receipt { get; }

        public int? LastVersion { get; set; }

        public int ItemSize { get; }

        public void EncodeItem(object item, byte[] data, int offset)
        {
            // The offset advances by each column's width even for skipped columns, so later
            // columns stay at their fixed positions.
            for (var i = 0; i < columns.Length; offset += columns[i].ColumnWidth ?? 0, i++)
            {
                if (members[i] == null)
                    continue;
                var value = members[i] is PropertyInfo p ? p.GetValue(item) : ((FieldInfo)members[i]).GetValue(item);
                var width = columns[i].ColumnWidth ?? 0;
                byte[] bytes;
                switch (columns[i].DataType)
                {
                    case ListDataType.Integer32: bytes = BitConverter.GetBytes(Convert.ToInt32(value)); break;
                    case ListDataType.Integer16: bytes = BitConverter.GetBytes(Convert.ToInt16(value)); break;
                    // Convert.ToSByte throws outside -128..127; unchecked then keeps the raw bit
                    // pattern, so -1 is stored as 0xFF.
                    case ListDataType.Integer8: bytes = new[] { unchecked((byte)Convert.ToSByte(value)) }; break;
                    case ListDataType.Float: bytes = BitConverter.GetBytes(Convert.ToSingle(value)); break;
                    case ListDataType.Double: bytes = BitConverter.GetBytes(Convert.ToDouble(value)); break;
                    case ListDataType.Bool: bytes = new[] { (byte)(Convert.ToBoolean(value) ? 1 : 0) }; break;
                    // Null encodes as empty text. Text longer than the column is cut to width
                    // bytes, and shorter text is zero-padded by the clear below.
                    case ListDataType.CharArray: bytes = Encoding.UTF8.GetBytes(value?.ToString() ?? string.Empty); break;
                    default: continue;
                }
                // Gives little-endian bytes on big-endian hosts. Text is a byte sequence and keeps
                // its order.
                if (!BitConverter.IsLittleEndian && columns[i].DataType != ListDataType.CharArray)
                    Array.Reverse(bytes);
                // Clearing first means a value shorter than the column, such as a 4-byte Integer32
                // in an 8-byte column, leaves zeros in the spare bytes rather than whatever was
                // there before.
                Array.Clear(data, offset, width);
                // A value wider than its column keeps only its first width bytes, the low-order
                // ones on little-endian hosts: 70000 in a 2-byte Integer32 column is stored as
                // 0x70 0x11.
                Array.Copy(bytes, 0, data, offset, Math.Min(bytes.Length, width));
            }
        }

        public T DecodeItem<T>(byte[] data, int offset) where T : new()
        {
            // T is held as object so that FieldInfo.SetValue also works when T is a struct,
            // because it changes the boxed copy that is cast back at the end.
            object item = new T();
            for (var i = 0; i < columns.Length; offset += columns[i].ColumnWidth ?? 0, i++)
            {
                if (members[i] == null)
                    continue;
                var width = columns[i].ColumnWidth ?? 0;
                // At least 8 bytes, so BitConverter can read a Double or an Int32 from a narrower
                // column with a zero tail. Example: a 2-byte Integer32 column holding 0x34 0x12
                // reads as 4660. A row running past the end of data makes Array.Copy throw.
                var raw = new byte[Math.Max(width, 8)];
                Array.Copy(data, offset, raw, 0, width);
                if (!BitConverter.IsLittleEndian && columns[i].DataType != ListDataType.CharArray)
                    Array.Reverse(raw, 0, width);
                object value;
                switch (columns[i].DataType)
                {
                    case ListDataType.Integer32: value = BitConverter.ToInt32(raw, 0); break;
                    case ListDataType.Integer16: value = BitConverter.ToInt16(raw, 0); break;
                    case ListDataType.Integer8: value = (sbyte)raw[0]; break;
                    case ListDataType.Float: value = BitConverter.ToSingle(raw, 0); break;
                    case ListDataType.Double: value = BitConverter.ToDouble(raw, 0); break;
                    case ListDataType.Bool: value = raw[0] != 0; break;
                    // Removes trailing zero padding; zeros inside the text stay.
                    case ListDataType.CharArray: value = Encoding.UTF8.GetString(raw, 0, width).TrimEnd('\0'); break;
                    default: continue;
                }
                if (members[i] is PropertyInfo p)
                    p.SetValue(item, Convert.ChangeType(value, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                else
                {
                    var f = (FieldInfo)members[i];
                    f.SetValue(item, Convert.ChangeType(value, Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType));
                }
            }
            return (T)item;
        }

        /// <summary>
        /// Ignores case and underscores: 'Item_Id' and 'itemid' both give 'itemid'. A null name
        /// becomes empty.
        /// </summary>
        private static string Key(string name) => (name ?? string.Empty).Replace("_", string.Empty).ToLowerInvariant();
    }
}
