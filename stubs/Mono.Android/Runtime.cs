// Stands in for Mono.Android's Android.Runtime and Java.Interop (JNI glue): no Java VM here, so JNI calls do nothing.
using System;
using System.Collections.Concurrent;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public struct JValue
    {
        readonly long value;
        public JValue(IntPtr value) { this.value = (long)value; }
        public JValue(int value) { this.value = value; }
        public JValue(long value) { this.value = value; }
        public JValue(bool value) { this.value = value ? 1 : 0; }
    }

    public static class JNIEnv
    {
        /// <summary>
        /// Returns IntPtr.Zero instead of a new Java instance handle as Mono.Android does, since no
        /// Java object is created here.
        /// </summary>
        public static IntPtr StartCreateInstance(string jniClassName, string signature, params JValue[] args) => IntPtr.Zero;
        public static void FinishCreateInstance(IntPtr instance, string signature, params JValue[] args) { }
        /// <summary>
        /// Always true; Mono.Android asks the Java VM whether the object is an instance of the
        /// class.
        /// </summary>
        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz) => true;
        public static string GetClassNameFromInstance(IntPtr obj) => Java.Lang.Object.PeekObject(obj)?.GetType().FullName;
        public static IntPtr GetObjectClass(IntPtr obj) => IntPtr.Zero;
        /// <summary>
        /// Hands back the same pointer; Mono.Android returns a new global reference that must later
        /// be deleted.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr obj) => obj;
        public static void DeleteGlobalRef(IntPtr obj) { }
        public static void DeleteLocalRef(IntPtr obj) { }
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static unsafe void CallVoidMethod(IntPtr obj, IntPtr method, JValue* args) { }
        public static unsafe bool CallBooleanMethod(IntPtr obj, IntPtr method, JValue* args) => false;
        public static IntPtr NewString(string text) => text == null ? IntPtr.Zero : new Java.Lang.String(text).Handle;
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Returns the delegate unchanged, where Mono.Android wraps it so managed exceptions are
        /// marshaled back to Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Java.Interop
{
    public interface IJavaPeerable : IDisposable
    {
        JniObjectReference PeerReference { get; }
        JniPeerMembers JniPeerMembers { get; }
    }

    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; }
        public bool IsValid => Handle != IntPtr.Zero;
    }

    public struct JniArgumentValue
    {
        readonly long value;
        public JniArgumentValue(IJavaPeerable value) { this.value = value == null ? 0 : (long)value.PeerReference.Handle; }
        public JniArgumentValue(IntPtr value) { this.value = (long)value; }
        public JniArgumentValue(int value) { this.value = value; }
        public JniArgumentValue(long value) { this.value = value; }
        public JniArgumentValue(float value) { this.value = BitConverter.SingleToInt32Bits(value); }
        public JniArgumentValue(double value) { this.value = BitConverter.DoubleToInt64Bits(value); }
        public JniArgumentValue(bool value) { this.value = value ? 1 : 0; }
    }

    public sealed class JniType
    {
        public JniType(string name) { Name = name; }
        public string Name { get; }
        public JniObjectReference PeerReference => default;
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            JniPeerType = new JniType(jniPeerTypeName);
            InstanceMethods = new JniInstanceMethods(this);
        }
        public string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
        public JniType JniPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
    }

    public sealed class JniInstanceMethods
    {
        internal JniInstanceMethods(JniPeerMembers members) { }
        /// <summary>
        /// Every member here does nothing and returns default values or invalid references, whereas
        /// Java.Interop invokes the Java constructor or method.
        /// </summary>
        public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) => default;
        public unsafe void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) { }
        public unsafe void InvokeAbstractVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) { }
        public unsafe bool InvokeAbstractBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => false;
        public unsafe JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => default;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
    public sealed class JavaTypeParametersAttribute : Attribute
    {
        public JavaTypeParametersAttribute(string[] typeParameters) { TypeParameters = typeParameters; }
        public string[] TypeParameters { get; }
    }

    public static class TypeManager
    {
        static readonly ConcurrentDictionary<string, Converter<string, Type>> lookups = new ConcurrentDictionary<string, Converter<string, Type>>();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookup)
        {
            for (int i = 0; i < packages.Length; i++)
                lookups[packages[i]] = lookup[i];
        }

        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            foreach (var m in mappings)
            {
                var parts = m.Split(':');
                if (parts.Length == 2 && parts[0] == javaType)
                    return parts[1];
            }
            return null;
        }
    }
}
