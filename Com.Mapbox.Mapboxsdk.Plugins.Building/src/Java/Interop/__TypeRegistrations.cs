using Android.Runtime;

namespace Java.Interop {
	// This extra class is added to ensure that the generated __TypeRegistrations class will compile
	// in all cases. If there are no Java.Interop-based binding projects referenced by this
	// project, then no bound package names will be registered with TypeManager. However,
	// __TypeRegistrations.RegisterPackages() will still be called, and it needs to be able to
	// find the TypeManager type in this assembly.
	partial class __TypeRegistrations {
		/// <summary>
		/// Registers an empty package list so the generated startup call still links when no
		/// Java.Interop bindings are referenced.
		/// </summary>
		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (new string[]{}, new global::System.Converter<string, global::System.Type>[]{} );
		}

		static global::System.Type Lookup (string[] mappings, string javaType)
		{
			// A null mapping means the Java type has no managed counterpart, so null is returned
			// rather than resolving a type name.
			var r = TypeManager.LookupTypeMapping (mappings, javaType);
			if (r == null)
				return null;
			return global::System.Type.GetType (r);
		}
	}
}
