using System;
using Android.Runtime;

namespace Java.Interop {
	// This type is not exported. It provides a link time reference to ensure
	// that all JLO registration code is present in the application in case it is
	// loaded dynamically by a backup plan.
	class __TypeRegistrations {

		[global::System.Runtime.Versioning.SupportedOSPlatform ("android21.0")]
		public static void RegisterPackages ()
		{
			// Both arrays are empty, so this call registers no package mappings.
			global::Java.Interop.TypeManager.RegisterPackages (
				new string[] {
				},
				new global::System.Converter <string, global::System.Type> [] {
				}
			);
		}

		static Type? Lookup (string[] mappings, string javaType)
		{
			// Gives a type name string or null; only a non-null name is resolved.
			var type = global::Java.Interop.TypeManager.LookupTypeMapping (mappings, javaType);
			if (type != null) {
				// Type.GetType returns null when the name cannot be resolved, so callers must
				// handle null either way.
				return Type.GetType (type);
			}
			return null;
		}
	}
}
