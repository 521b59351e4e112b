// Stands in for the Mapbox annotation plugin's annotation classes (Circle, Symbol, Fill, Line) and drag event args, which the annotation plugin binding names but does not hold.
using System;
using Android.Runtime;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
    /// <summary>
    /// Only the JNI handle constructors are declared on these annotation types. The plugin's
    /// annotations also expose their id, geometry and draggable flag, and Circle, Symbol, Fill and
    /// Line add style getters and setters, such as a circle's radius, none of which can be reached
    /// through this stub.
    /// </summary>
    [Register("com/mapbox/mapboxsdk/plugins/annotation/Annotation", DoNotGenerateAcw = true)]
    public abstract class Annotation : Java.Lang.Object
    {
        protected Annotation(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("com/mapbox/mapboxsdk/plugins/annotation/Circle", DoNotGenerateAcw = true)]
    public class Circle : Annotation
    {
        protected Circle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("com/mapbox/mapboxsdk/plugins/annotation/Symbol", DoNotGenerateAcw = true)]
    public class Symbol : Annotation
    {
        protected Symbol(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("com/mapbox/mapboxsdk/plugins/annotation/Fill", DoNotGenerateAcw = true)]
    public class Fill : Annotation
    {
        protected Fill(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("com/mapbox/mapboxsdk/plugins/annotation/Line", DoNotGenerateAcw = true)]
    public class Line : Annotation
    {
        protected Line(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AnnotationDragEventArgs : EventArgs
    {
        public AnnotationDragEventArgs(Annotation annotation) { Annotation = annotation; }
        public Annotation Annotation { get; }
    }

    public class AnnotationDragStartedEventArgs : EventArgs
    {
        public AnnotationDragStartedEventArgs(Annotation annotation) { Annotation = annotation; }
        public Annotation Annotation { get; }
    }

    public class AnnotationDragFinishedEventArgs : EventArgs
    {
        public AnnotationDragFinishedEventArgs(Annotation annotation) { Annotation = annotation; }
        public Annotation Annotation { get; }
    }
}
