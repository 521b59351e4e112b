// Stands in for AndroidX ViewPager: a view group that keeps the current item and tells its page-change listeners.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace AndroidX.ViewPager.Widget
{
    [Register("androidx/viewpager/widget/ViewPager", DoNotGenerateAcw = true)]
    public class ViewPager : Android.Views.ViewGroup
    {
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        int currentItem;
        public ViewPager(Context context) : base(context) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int CurrentItem
        {
            get => currentItem;
            // Calls OnPageSelected on every set, even unchanged or out-of-range values; AndroidX
            // clamps to the adapter and skips an unchanged item.
            set { currentItem = value; foreach (var l in listeners.ToArray()) l.OnPageSelected(value); }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);
        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => listeners.Remove(listener);

        public interface IOnPageChangeListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }
    }
}
