using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public abstract class SwipeGestureView : ContentView
    {
        private const double MinimumSwipeDistance = 50;
        private double panX;

        protected SwipeGestureView()
        {
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += (sender, e) =>
            {
                if (e.StatusType == GestureStatus.Running)
                    panX = e.TotalX;
                else if (e.StatusType == GestureStatus.Completed)
                {
                    if (panX <= -MinimumSwipeDistance)
                        OnSwipeLeft();
                    else if (panX >= MinimumSwipeDistance)
                        OnSwipeRight();
                    panX = 0;
                }
            };
            GestureRecognizers.Add(pan);
        }

        public abstract void OnSwipeLeft();

        public abstract void OnSwipeRight();
    }
}
