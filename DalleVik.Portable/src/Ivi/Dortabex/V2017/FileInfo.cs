/*
 * Protobuf-net contract for one file entry: a name and an integer size, serialized by tag number.
 * Wire fields it does not recognise are held in the extension object, so they are kept when the
 * entry is written out again.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"FileInfo")]
	public partial class FileInfo : global::ProtoBuf.IExtensible
	{

		private string _Name;
		/// <summary>
		/// Marked required, so unlike the other members tag 1 is not skipped for holding a default
		/// value.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name = @"Name", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}
		private int _Size;
		[ProtoMember(2, IsRequired = false, Name = @"Size", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(default(int))]
		public int Size
		{
			get { return _Size; }
			set { _Size = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

}
