/*
 * Protobuf-net contract pairing a path string under tag 1 with a byte array under tag 2.
 */
using System.ComponentModel;
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"PackageManifestItem")]
	public partial class PackageManifestItem : global::ProtoBuf.IExtensible
	{

		private string _FilePathName = @"";
		[ProtoMember(1, IsRequired = false, Name = @"FilePathName", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue("")]
		public string FilePathName
		{
			get { return _FilePathName; }
			set { _FilePathName = value; }
		}
		private byte[] _MD5Hash;
		/// <summary>
		/// A null array is the default and is not written; a set array goes out as length-delimited
		/// bytes.
		/// </summary>
		[ProtoMember(2, IsRequired = false, Name = @"MD5Hash", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[DefaultValue(null)]
		public byte[] MD5Hash
		{
			get { return _MD5Hash; }
			set { _MD5Hash = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

}
