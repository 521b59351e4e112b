/*
 * Keeps two attached properties on any BindableObject: a lazy-initialization state and a derived
 * IsLoaded flag. Setting the state fires UpdateIsLoaded, which recomputes IsLoaded from it, so
 * callers write the state and read IsLoaded. Both properties bind TwoWay by default and are
 * registered with ILazyInitializeAsync as the declaring type.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public static class LazyInitializeAsync
    {
        /// <summary>
        /// Attached state for lazily built pages. Every change recomputes IsLoaded.
        /// </summary>
        public static readonly BindableProperty LazyInitializeStateProperty =
            BindableProperty.CreateAttached(
                "LazyInitializeState",
                typeof(LazyInitializeState),
                typeof(ILazyInitializeAsync),
                default(LazyInitializeState),
                BindingMode.TwoWay,
                propertyChanged: UpdateIsLoaded);

        public static void SetLazyInitializeState(BindableObject view, LazyInitializeState value)
        {
            view.SetValue(LazyInitializeStateProperty, value);
        }

        public static LazyInitializeState GetLazyInitializeState(this BindableObject view)
        {
            return (LazyInitializeState)view.GetValue(LazyInitializeStateProperty);
        }

        /// <summary>
        /// Starts false. SetIsLoaded writes it directly, so a value written that way stays until
        /// the state next changes.
        /// </summary>
        public static readonly BindableProperty IsLoadedProperty =
            BindableProperty.CreateAttached("IsLoaded", typeof(bool), typeof(ILazyInitializeAsync), false, BindingMode.TwoWay);

        public static void SetIsLoaded(BindableObject view, bool value)
        {
            view.SetValue(IsLoadedProperty, value);
        }
        
        public static bool GetIsLoaded(this BindableObject view)
        {
            return (bool)view.GetValue(IsLoadedProperty);
        }

        /// <summary>
        /// Loaded means any state other than Uninitialized or Initializing, so a new state value
        /// counts as loaded.
        /// </summary>
        static void UpdateIsLoaded(BindableObject bindable, object oldValue, object newValue)
        {
            // Reads the stored state rather than newValue. By the time this callback runs, the two
            // hold the same value.
            var lazyInitializeState = GetLazyInitializeState(bindable);

            var isLoaded = lazyInitializeState != LazyInitializeState.Uninitialized && lazyInitializeState != LazyInitializeState.Initializing;

            // IsLoaded has no change callback, so this write does not trigger any further updates.
            bindable.SetValue(IsLoadedProperty, isLoaded);
        }

    }
}
