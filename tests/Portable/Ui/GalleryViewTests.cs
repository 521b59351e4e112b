using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable;
using Xamarin.Forms;
using Xunit;
using static DalleVik.Tests.Portable.Rides.RideRecordingJobTests;

namespace DalleVik.Tests.Portable.Ui
{
    [Collection("BackendVehiclesJobTests")]
    public class GalleryViewTests
    {
        /// <summary>A gallery given a second list shows that list's pages and one dot for each, not the first list's.</summary>
        [Fact]
        public async Task ASecondListReplacesThePagesAndDots()
        {
            var main = MainLoop();
            var done = new TaskCompletionSource<(List<View> Pages, int Dots)>();
            var second = new List<ContentView> { new ContentView(), new ContentView() };
            main.Post(() =>
            {
                try
                {
                    var gallery = new GalleryView(300, showPageIndicatorDots: true, showArrows: false)
                    {
                        ItemSource = new List<ContentView> { new ContentView(), new ContentView(), new ContentView() }
                    };
                    gallery.OnSwipeLeft();
                    gallery.OnSwipeLeft();
                    gallery.ItemSource = second;
                    var grids = ((Grid)gallery.Content).Children;
                    done.SetResult((((Grid)grids[0]).Children.ToList(), ((StackLayout)grids[1]).Children.Count));
                }
                catch (Exception e) { done.SetException(e); }
            });
            var (pages, dots) = await done.Task.WaitAsync(TimeSpan.FromSeconds(20));

            Assert.Equal(second, pages);
            Assert.Equal(2, dots);
        }
    }
}
