using Android.Content;
using Android.OS;
using Splat;
using System;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(DalleVik.Droid.ListViewRenderer))]

namespace DalleVik.Droid
{
    public class ListViewRenderer : global::Xamarin.Forms.Platform.Android.ListViewRenderer, IEnableLogger
    {
        public ListViewRenderer(Context context) : base(context) { }

        /// <summary>
        /// The base restore can throw on an incompatible saved state; the fallback restores the
        /// view's current state so the restore still completes.
        /// </summary>
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            try {
                base.OnRestoreInstanceState(state);
            } catch (Exception ex) {
                this.Log().Warn(ex, "WARNING: ListViewRenderer.OnRestoreInstanceState");
                // if the base version fails, skip the restore type work and just call the save version of the event
                base.OnRestoreInstanceState(this.OnSaveInstanceState());
            }
        }
    }
}
