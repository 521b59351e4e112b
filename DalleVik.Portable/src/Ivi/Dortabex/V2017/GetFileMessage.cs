/*
 * Protobuf-net contract naming one file to fetch: where it lives, its name, and whether a
 * compressed copy is asked for.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"GetFileMessage")]
	public partial class GetFileMessage : global::ProtoBuf.IExtensible
	{

		/// <summary>
		/// The initializer matches DefaultValue, so a message left at eUsbStick sends no tag 1 and
		/// decodes back to eUsbStick.
		/// </summary>
		private FileLocation _Location = FileLocation.eUsbStick;
		[ProtoMember(1, IsRequired = false, Name = @"Location", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		[DefaultValue(FileLocation.eUsbStick)]
		public FileLocation Location
		{
			get { return _Location; }
			set { _Location = value; }
		}
		/// <summary>
		/// Starts as an empty string, which equals its DefaultValue, so an unset name is not
		/// written.
		/// </summary>
		private string _Name = @"";
		[ProtoMember(2, IsRequired = false, Name = @"Name", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue("")]
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}
		private bool _RequestCompressed;
		/// <summary>
		/// False is the default and is omitted; only true puts tag 3 on the wire.
		/// </summary>
		[ProtoMember(3, IsRequired = false, Name = @"RequestCompressed", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue(default(bool))]
		public bool RequestCompressed
		{
			get { return _RequestCompressed; }
			set { _RequestCompressed = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

}
