using System;
using System.Globalization;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using Xamarin.Forms;
using Xunit;

namespace DalleVik.Tests.Portable.Ui
{
    public class RootConverterTests
    {
        private static object Run(IValueConverter converter, object value)
            => converter.Convert(value, typeof(object), null, CultureInfo.GetCultureInfo("en-US"));

        [Fact]
        public void ElapsedTimeAndVisibilityFollowTheirRules()
        {
            var synced = new TimeElapsedConverter("Last synced", "Syncing");
            Assert.Equal("Syncing", Run(synced, null));
            Assert.Equal("Last synced " + StringResources.GeneralTimeFormatJustNow, Run(synced, DateTime.UtcNow));
            Assert.StartsWith(StringResources.TimeElapsedConverterYesterday.ToTitleCase() + ", ", (string)Run(new TimeElapsedConverter(), DateTime.Now.AddHours(-30)));
            Assert.Equal(StringResources.TimeElapsedConverterLastUpdateUnknown, Run(new TimeElapsedConverter(), null));
            Assert.Equal(false, Run(new ReverseBooleanConverter(), true));
            Assert.Equal(true, Run(new ReverseBooleanConverter(), null));
            Assert.Equal(true, Run(new ErrorStringValueConverter(), "Required"));
            Assert.Equal(false, Run(new ErrorStringValueConverter(), ""));
        }
    }
}
