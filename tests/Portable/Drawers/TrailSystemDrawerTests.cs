using System;
using DalleVik.Portable;
using DalleVik.Portable.PageModels;
using Xunit;

namespace DalleVik.Tests.Portable.Drawers
{
    public class TrailSystemDrawerTests
    {
        /// <summary>A season stored with the dates of the year it was entered (July 10 to 20, 2015) opens the trail system each July 10 to 20.</summary>
        [Fact]
        public void A_trail_systems_drawer_shows_it_open_within_its_one_month_season_in_a_later_year()
        {
            TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
            var drawer = new TrailSystemDrawerViewModel(null, null, null, null)
            {
                TrailSystem = new TrailSystem { Season = new TrailSystem.TrailSystemSeason { Begin = new DateTime(2015, 7, 10), End = new DateTime(2015, 7, 20) } },
                CurrentDate = new DateTime(2024, 7, 15),
            };

            Assert.True(drawer.TrailSystemIsOpen);
        }
    }
}
