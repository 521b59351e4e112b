/*
 * Turns a lambda such as x => x.Vehicle.Name into the path string "Vehicle.Name" and builds an
 * ordinary Binding from it. Because of this, a renamed property breaks at compile time rather than
 * silently at runtime.
 */
using System;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>Typed bindings in the form the older Xamarin.Forms API took them: the path is read off the lambda.</summary>
    public static class TypedBindingExtensions
    {
        public static void SetBinding<TSource>(this BindableObject self, BindableProperty targetProperty, Expression<Func<TSource, object>> sourceProperty,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(Path(sourceProperty), mode, converter, stringFormat: stringFormat));

        public static void SetBinding<TSource>(this DataTemplate self, BindableProperty targetProperty, Expression<Func<TSource, object>> sourceProperty,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(Path(sourceProperty), mode, converter, stringFormat: stringFormat));

        public static void SetBinding(this DataTemplate self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

        /// <summary>
        /// The loop walks the member chain from the outer member inward. For x =&gt; x.Vehicle.Name
        /// it first gets "Name", then "Vehicle.Name", and it stops at x because the parameter is
        /// not a member access.
        /// </summary>
        static string Path(LambdaExpression lambda)
        {
            // A value-type member is boxed to object inside a Convert node, for example x =>
            // x.Count, so that wrapper is taken off first.
            var body = lambda.Body is UnaryExpression unary ? unary.Operand : lambda.Body;
            var path = "";
            for (var member = body as MemberExpression; member != null; member = member.Expression as MemberExpression)
                path = path.Length == 0 ? member.Member.Name : member.Member.Name + "." + path;
            // Anything that is not a member chain, such as x => x itself, gives ".", which binds
            // to the source object.
            return path.Length == 0 ? "." : path;
        }
    }
}
