using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    /// <summary>A view told of swipes by its platform renderer.</summary>
    public class SwipeView : ContentView
    {
        public virtual void OnSwipeLeft() { }

        public virtual void OnSwipeRight() { }

        public virtual void OnSwipeUp() { }

        public virtual void OnSwipeDown() { }
    }
}
