using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Droid.LocalServices.Notifications;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xunit;

namespace DalleVik.Tests.Droid
{
    public class DroidPlatformTests
    {
        [Fact]
        public void PortableEffectNamesReachTheDroidEffects()
        {
            Forms.Init(new Android.App.Application(), null);
            Assert.IsType<DalleVik.Droid.Effects.MaxLinesEffect>(Effect.Resolve("RideCommand.MaxLinesEffect"));
            Assert.IsType<DalleVik.Droid.Effects.EditorStyleEffect>(Effect.Resolve("RideCommand.EditorStyleEffect"));
        }

        [Fact]
        public async Task NotificationPermissionIsAskedForOnlyOnceOnAndroid13()
        {
            var essentials = DispatchProxy.Create<IXamarinEssentialsService, Essentials>();
            var service = new DroidNotificationPlatformService(essentials);
            Assert.False(await service.HasPriorPermissionRequestAsync());
            await service.RequestPermissionAsync();
            Assert.True(await service.HasPriorPermissionRequestAsync());
        }

        /// <summary>Android 13 with preferences kept in memory.</summary>
        public class Essentials : DispatchProxy
        {
            readonly Dictionary<string, object> preferences = new Dictionary<string, object>();

            protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
            {
                "get_MajorPlaformVersion" => 13,
                "PreferencesGet" => preferences.TryGetValue((string)args[0], out var v) ? v : args[1],
                "PreferencesSet" => preferences[(string)args[0]] = args[1],
                _ => throw new System.NotSupportedException(method.Name),
            };
        }
    }
}
