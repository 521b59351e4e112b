/*
 * Protobuf-net contract with a single field, a FileLocation sent as a varint under tag 1.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"GetFileListMessage")]
	public partial class GetFileListMessage : global::ProtoBuf.IExtensible
	{

		/// <summary>
		/// The initializer and DefaultValue agree on eUsbStick. An unset Location is therefore left
		/// out of the output, and a reader that finds no tag 1 keeps eUsbStick.
		/// </summary>
		private FileLocation _Location = FileLocation.eUsbStick;
		[ProtoMember(1, IsRequired = false, Name = @"Location", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(FileLocation.eUsbStick)]
		public FileLocation Location
		{
			get { return _Location; }
			set { _Location = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

}
