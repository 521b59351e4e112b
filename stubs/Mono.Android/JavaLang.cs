// Stands in for Mono.Android's Java.Lang peers (Object, Throwable, boxed values); a handle is a process-local id, no Java VM.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public partial class Object : IJavaObject, IJavaPeerable, IDisposable
    {
        static long lastHandle;
        static readonly ConcurrentDictionary<IntPtr, WeakReference<IJavaObject>> peers = new ConcurrentDictionary<IntPtr, WeakReference<IJavaObject>>();
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));

        public Object() { SetHandle(NewHandle(), JniHandleOwnership.DoNotTransfer); }
        public Object(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }

        public IntPtr Handle { get; private set; }
        public JniObjectReference PeerReference => new JniObjectReference(Handle);
        public virtual JniPeerMembers JniPeerMembers => _members;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual Type ThresholdType => GetType();

        internal static IntPtr NewHandle() => (IntPtr)Interlocked.Increment(ref lastHandle);
        internal static void Track(IntPtr handle, IJavaObject peer) { if (handle != IntPtr.Zero) peers[handle] = new WeakReference<IJavaObject>(peer); }

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            if (value == IntPtr.Zero) value = NewHandle();
            Handle = value;
            Track(value, this);
        }

        public static IJavaObject PeekObject(IntPtr handle) =>
            handle != IntPtr.Zero && peers.TryGetValue(handle, out var w) && w.TryGetTarget(out var o) ? o : null;

        /// <summary>
        /// Only a peer still alive in the handle table is found; any other handle gives null here,
        /// whereas Mono.Android builds a new managed wrapper for the Java object.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => PeekObject(handle) as T;
        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => PeekObject(handle) as T;

        /// <summary>
        /// This is a plain C# cast, so an object that is not a T gives null here, whereas
        /// Mono.Android's JavaCast throws InvalidCastException.
        /// </summary>
        public T JavaCast<T>() where T : class, IJavaObject => this as T;

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { if (Handle != IntPtr.Zero) peers.TryRemove(Handle, out _); }

        /// <summary>
        /// Equality is by reference only, and no box class overrides it, so two Integer or String
        /// peers holding the same value are unequal here, unlike Java's equals on those classes.
        /// </summary>
        public virtual bool Equals(Object obj) => ReferenceEquals(this, obj);
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static implicit operator Object(Object[] value) => value == null ? null : new ArrayObject(value);
        public static explicit operator Object[](Object value) => (value as ArrayObject)?.Items;
        public static implicit operator Object(byte[] value) => value == null ? null : new ByteArrayObject(value);
        public static explicit operator byte[](Object value) => (value as ByteArrayObject)?.Bytes;

        sealed class ByteArrayObject : Object
        {
            public ByteArrayObject(byte[] bytes) { Bytes = bytes; }
            public byte[] Bytes { get; }
        }
        public static explicit operator float(Object value) => (value as Number)?.FloatValue() ?? throw new InvalidCastException();
        public static explicit operator int(Object value) => (value as Number)?.IntValue() ?? throw new InvalidCastException();
        public static explicit operator double(Object value) => (value as Number)?.DoubleValue() ?? throw new InvalidCastException();
        public static explicit operator bool(Object value) => (value as Boolean)?.BooleanValue() ?? throw new InvalidCastException();

        /// <summary>A Java array of objects.</summary>
        sealed class ArrayObject : Object
        {
            public ArrayObject(Object[] items) { Items = items; }
            public Object[] Items { get; }
        }
    }

    public interface ICharSequence : IJavaObject, IJavaPeerable { }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public abstract class Number : Object
    {
        protected Number() { }
        public abstract double DoubleValue();
        public int IntValue() => (int)DoubleValue();
        public float FloatValue() => (float)DoubleValue();
        /// <summary>
        /// All three conversions go through double, so a Long beyond 2^53 comes back rounded,
        /// whereas Java's longValue is exact.
        /// </summary>
        public long LongValue() => (long)DoubleValue();
    }

    public sealed class Integer : Number
    {
        public static Class Type { get; } = Class.FromType(typeof(int));
        readonly int value;
        public Integer(int value) { this.value = value; }
        public override double DoubleValue() => value;
        public override string ToString() => value.ToString();
    }

    public sealed class Long : Number
    {
        readonly long value;
        public Long(long value) { this.value = value; }
        public override double DoubleValue() => value;
        public override string ToString() => value.ToString();
    }

    public sealed class Float : Number
    {
        readonly float value;
        public Float(float value) { this.value = value; }
        public Float(double value) { this.value = (float)value; }
        public override double DoubleValue() => value;
        /// <summary>
        /// A whole value prints with no fraction here (1 gives "1"), whereas Java's Float.toString
        /// and Double.toString give "1.0".
        /// </summary>
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Double : Number
    {
        readonly double value;
        public Double(double value) { this.value = value; }
        public override double DoubleValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Boolean : Object
    {
        readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public bool BooleanValue() => value;
        public override string ToString() => value ? "true" : "false";
    }

    [Register("java/lang/Throwable", DoNotGenerateAcw = true)]
    public class Throwable : System.Exception, IJavaObject, IJavaPeerable
    {
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Throwable", typeof(Throwable));
        public Throwable() { Handle = Object.NewHandle(); Object.Track(Handle, this); }
        public Throwable(string message) : base(message) { Handle = Object.NewHandle(); Object.Track(Handle, this); }
        public Throwable(string message, Throwable cause) : base(message, cause) { Handle = Object.NewHandle(); Object.Track(Handle, this); }
        public Throwable(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; Object.Track(Handle, this); }
        public IntPtr Handle { get; }
        public JniObjectReference PeerReference => new JniObjectReference(Handle);
        public virtual JniPeerMembers JniPeerMembers => _members;
        public Throwable Cause => InnerException as Throwable;
        public void Dispose() { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, Throwable cause) : base(message, cause) { }
        public Exception(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
        public IOException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }
}
