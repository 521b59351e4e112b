/*
 * Protobuf-net contract wrapping a repeated list of PackageManifestItem entries under tag 1.
 */
using ProtoBuf;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
	[ProtoContract(Name = @"PackageManifest")]
	public partial class PackageManifest : global::ProtoBuf.IExtensible
	{

		/// <summary>
		/// Readonly and get-only, so it can only be filled through Add, and deserialization adds to
		/// this same instance. Each item goes out as a nested length-delimited message.
		/// </summary>
		private readonly global::System.Collections.Generic.List<PackageManifestItem> _FileList = new global::System.Collections.Generic.List<PackageManifestItem>();
		[ProtoMember(1, Name = @"FileList", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public global::System.Collections.Generic.List<PackageManifestItem> FileList
		{
			get { return _FileList; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
