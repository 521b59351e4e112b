/*
 * Tests the app's shared foundation types: change tracking, soft deletion, conflict handling and
 * cloning on the model base; the configuration and user repositories sharing one cache; the
 * configuration service's reset of per-type sync dates; unit conversion and parsing for display;
 * bulk and in-place changes on the observable collection; the shipped app settings; and lenient
 * enum parsing from JSON. Several tests set process-wide state, such as the current culture or the
 * static metric-units flag, before asserting on formatted text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Synchronizer2;
using Newtonsoft.Json;
using Xunit;

namespace DalleVik.Tests.Portable.Start
{
    public class ModelBaseTests
    {
        class Note : ModelBase, ISynchronizable
        {
            string text;

            public string Text
            {
                get => text;
                set => SetProperty(ref text, value);
            }
        }

        [Fact]
        public void A_change_marks_the_model_changed_and_notifies_once_an_equal_value_does_neither()
        {
            var note = new Note { Text = "a" };
            // Clears the flag set by the initializer so the checks start from an unchanged model.
            note.IsChanged = false;
            var raised = new List<string>();
            note.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Assigning the value already held must neither mark the model changed nor raise
            // PropertyChanged.
            note.Text = "a";
            Assert.False(note.IsChanged);
            Assert.Empty(raised);

            note.Text = "b";
            Assert.True(note.IsChanged);
            // A differing value raises exactly one notification, named after the property.
            Assert.Single(raised, nameof(Note.Text));
        }

        [Fact]
        public void Soft_delete_and_server_presence_follow_the_stamps()
        {
            var note = new Note { Guid = Guid.NewGuid() };
            Assert.False(note.IsSoftDeleted);
            Assert.False(note.ExistsOnServer);
            Assert.Equal(note.Guid.ToString(), note.GuidKey);

            // Once both stamps are set, the note counts both as soft deleted and as present on the
            // server.
            note.LastModifiedDate = DateTime.UtcNow;
            note.DeletionDate = DateTime.UtcNow;
            Assert.True(note.IsSoftDeleted);
            Assert.True(note.ExistsOnServer);
        }

        [Fact]
        public void A_conflict_takes_the_copy_modified_last_and_keeps_the_local_one_otherwise()
        {
            var local = new Note { LastModifiedDate = new DateTime(2024, 1, 2) };
            var newer = new Note { LastModifiedDate = new DateTime(2024, 1, 3) };
            var older = new Note { LastModifiedDate = new DateTime(2024, 1, 1) };

            // The incoming copy was modified a day later, so the result is Take and the out value
            // is that copy.
            Assert.Equal(ConflictResult.Take, local.ResolveConflict(newer, out var taken));
            Assert.Same(newer, taken);
            Assert.Equal(ConflictResult.Keep, local.ResolveConflict(older, out var kept));
            Assert.Same(local, kept);
            // The explicit type argument is needed because null gives the compiler no type to
            // infer; with nothing to compare against, the local copy is kept.
            Assert.Equal(ConflictResult.Keep, local.ResolveConflict<Note>(null, out kept));
            Assert.Same(local, kept);
        }

        [Fact]
        public void A_clone_carries_the_identity_and_stamps()
        {
            var source = new Note { Guid = Guid.NewGuid(), Name = "n", CreationDate = new DateTime(2024, 5, 1), DeletionDate = new DateTime(2024, 5, 2) };
            var clone = new Note();
            // No LastModifiedDate is set on the source, yet the clone reports soft deletion after
            // the copy, so the deletion stamp travels with the identity.
            source.PopulateClone(clone);
            Assert.Equal(source.Guid, clone.Guid);
            Assert.Equal("n", clone.Name);
            Assert.Equal(source.CreationDate, clone.CreationDate);
            Assert.True(clone.IsSoftDeleted);
        }
    }

    public class SingletonStoreTests
    {
        [Fact]
        public async System.Threading.Tasks.Task The_configuration_and_the_signed_in_user_each_keep_their_own_entry_in_one_cache()
        {
            // Both repositories write to this one in-memory cache, so the check is that saving the
            // user leaves the configuration's entry intact.
            var cache = Akavache.BlobCache.InMemory;
            var configurations = new DalleVik.Portable.Storage.ConfigurationRepository(cache);
            var device = Guid.NewGuid();
            await configurations.Upsert(c => c.DeviceGuid = device);
            await new DalleVik.Portable.Storage.UserRepository(cache, configurations).Upsert(u => u.AccessToken = "token");

            Assert.Equal(device, (await configurations.Get())?.DeviceGuid);
        }

        /// <summary>The rides list's pull to refresh resets the rides' last sync date; the stored configuration, which the next start reads, has it reset
        /// once the reset is done.</summary>
        [Fact]
        public async System.Threading.Tasks.Task A_reset_of_the_rides_last_sync_date_is_stored_when_the_reset_is_done()
        {
            var configurations = new DalleVik.Portable.Storage.ConfigurationRepository(DalleVik.Tests.Portable.Rides.RideRecordingJobTests.Store(":memory:"));
            // The rides' entry is keyed by the full name of the RideRecording type.
            var rides = typeof(RideRecording).ToString();
            await configurations.Upsert(c => c.LastSynchronizedIndividual = new Dictionary<string, DateTime> { [rides] = new DateTime(2025, 6, 1) });
            var config = new DalleVik.Portable.Services.ConfigurationService(configurations, new DalleVik.Portable.Extensions.ThreadInvocationHelper());
            // The service loads its configuration in the background; the reset is called only once
            // it has loaded.
            while (config.CurrentConfiguration == null)
                await System.Threading.Tasks.Task.Delay(10);

            await config.ResetLastSynchronizedIndividualDates(new List<string> { rides });

            // The configuration read back from the repository, not from the service, holds
            // DateTime.MinValue for the rides.
            Assert.Equal(DateTime.MinValue, (await configurations.Get()).LastSynchronizedIndividual[rides]);
        }
    }

    public class UserUnitsConverterTests
    {
        [Fact]
        public void Distances_show_in_the_users_units_and_split_into_whole_and_fractional_parts()
        {
            // Invariant culture fixes the decimal separator to a dot, so the expected strings hold
            // on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var tenKilometers = Distance.InKilometers(10);

            // 10 km is 6.21 miles, shown as 6.2 mi; with true as the parameter the same distance
            // shows in kilometres as 10.0 km.
            Assert.Equal("6.2 mi", new UserUnitsConverter(UserUnits.MiKm).Convert(tenKilometers, typeof(string), false, null));
            Assert.Equal("10.0 km", new UserUnitsConverter(UserUnits.MiKm).Convert(tenKilometers, typeof(string), true, null));
            // With F1 the number is 6.2; the whole-number option keeps the part before the
            // separator, the fractional option the separator and what follows.
            Assert.Equal("6", new UserUnitsConverter(UserUnits.MiKm, "F1", UserUnitsDisplay.WholeNumberOnly).Convert(tenKilometers, typeof(string), false, null));
            Assert.Equal(".2", new UserUnitsConverter(UserUnits.MiKm, "F1", UserUnitsDisplay.FractionalNumberOnly).Convert(tenKilometers, typeof(string), false, null));
            Assert.Equal("mi", new UserUnitsConverter(UserUnits.MiKm, displayOption: UserUnitsDisplay.UnitsOnly).Convert(tenKilometers, typeof(string), false, null));
            // A null value shows the text given as the third constructor argument.
            Assert.Equal("-", new UserUnitsConverter(UserUnits.MiKm, "F1", "-").Convert(null, typeof(string), false, null));
            // 100 read as metres of elevation is 328.08 feet, shown without decimals.
            Assert.Equal("328 ft", UserUnitsConverter.CreateForElevation().Convert(100d, typeof(string), false, null));
        }

        [Fact]
        public void Other_quantities_and_the_user_setting_pick_their_units()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The metric flag is static and shared by every model, so it is set here and put back
            // to false in the finally block.
            ModelBase.StaticUseMetricUnits = false;
            Assert.Equal("32 psi", UserUnitsConverter.NumberAndUnits(Pressure.InPSI(32), UserUnits.PsiKpa, "F0"));
            // 100 km/h is 62.14 mph and 100 °C is 212 °F; F0 drops the decimals.
            Assert.Equal("62 mph", UserUnitsConverter.NumberAndUnits(Speed.InKilometersPerHour(100), UserUnits.MphKph, "F0"));
            Assert.Equal("212 °F", UserUnitsConverter.NumberAndUnits(Temperature.InCelsius(100), UserUnits.oFoC, "F0"));
            Assert.Null(UserUnitsConverter.NumberAndUnits(null, UserUnits.MiKm));

            ModelBase.StaticUseMetricUnits = true;
            try
            {
                Assert.Equal("km", UserUnitsConverter.Units(UserUnits.MiKm));
                Assert.Equal("100 °C", UserUnitsConverter.NumberAndUnits(Temperature.InCelsius(100), UserUnits.oFoC, "F0"));
                // 20000 square metres make 2 hectares, and the format 0.# leaves out the empty
                // decimal.
                Assert.Equal("2 ha", UserUnitsConverter.NumberAndUnits(20000d, UserUnits.SqMiAndAcresOrSqKmAndHectaresOrSqFtAndSqMeters, "0.#"));
            }
            finally
            {
                ModelBase.StaticUseMetricUnits = false;
            }
        }

        [Fact]
        public void A_typed_odometer_is_read_in_the_users_units()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.True(UserUnitsConverter.TryParse("10", UserUnits.MiKm, out var distance));
            // 10 miles is 10 × 1609.344 = 16093.44 metres, compared to two decimal places.
            Assert.Equal(16093.44, distance.Meters, 2);
            Assert.False(UserUnitsConverter.TryParse("ten", UserUnits.MiKm, out _));
        }
    }

    public class ObservableCollectionExTests
    {
        [Fact]
        public void Bulk_changes_raise_one_reset_each()
        {
            var list = new ObservableCollectionEx<int>(new[] { 1, 2 });
            var events = new List<NotifyCollectionChangedAction>();
            list.CollectionChanged += (s, e) => events.Add(e.Action);

            // Set, AddRange and Remove each raise one Reset; the empty AddRange at the end raises
            // none, so four calls give three events.
            list.Set(new[] { 3, 4, 5 });
            list.AddRange(new[] { 6, 7 });
            // From 3, 4, 5, 6, 7 the predicate removes 4 and 6, and Remove returns that count.
            Assert.Equal(2, list.Remove(i => i % 2 == 0));
            list.AddRange(new int[0]);

            Assert.Equal(new[] { 3, 5, 7 }, list);
            Assert.Equal(Enumerable.Repeat(NotifyCollectionChangedAction.Reset, 3), events);
        }

        [Fact]
        public void Update_and_refresh_replace_in_place()
        {
            var a = new Box("a", 1);
            var list = new ObservableCollectionEx<Box>(new[] { a, new Box("b", 1) });
            var events = new List<NotifyCollectionChangedEventArgs>();
            list.CollectionChanged += (s, e) => events.Add(e);

            var newerA = new Box("a", 2);
            list.Update(new[] { newerA, new Box("c", 1) }, new BoxComparer());
            // The two calls together raise exactly two events, both Replace, with no Add, Remove
            // or Reset, and the list ends with newerA first and two items.
            list.Refresh(newerA);

            Assert.Same(newerA, list[0]);
            Assert.Equal(2, list.Count);
            Assert.All(events, e => Assert.Equal(NotifyCollectionChangedAction.Replace, e.Action));
            Assert.Equal(2, events.Count);
        }

        [Fact]
        public void Replacing_keeps_the_held_instances_of_equal_items()
        {
            var a = new Box("a", 1);
            var b = new Box("b", 1);
            var pinned = new Box("p", 1);
            var list = new List<Box> { a, b, pinned };
            var merged = new List<string>();

            // The comparer matches the held a with the incoming a despite the newer version; b is
            // dropped, p is kept by the last predicate, and c is appended.
            var changed = list.ReplaceAndPreserveEqualItems(new[] { new Box("a", 2), new Box("c", 1) }, new BoxComparer(),
                (held, incoming) => merged.Add(held.Key), box => box.Key == "p");

            Assert.True(changed);
            Assert.Equal(new[] { "a", "p", "c" }, list.Select(x => x.Key));
            // The held a stays in the list rather than the incoming one, and the merge callback
            // runs for that match only.
            Assert.Same(a, list[0]);
            Assert.Equal(new[] { "a" }, merged);
            // Passing the list's own items changes nothing, so the call returns false.
            Assert.False(list.ReplaceAndPreserveEqualItems(list.ToList(), new BoxComparer()));
        }

        class Box
        {
            public Box(string key, int version) { Key = key; Version = version; }
            public string Key { get; }
            public int Version { get; }
        }

        class BoxComparer : IEqualityComparer<Box>
        {
            /// <summary>
            /// Equality and hash use the key only, so boxes with the same key and different
            /// versions count as the same item.
            /// </summary>
            public bool Equals(Box x, Box y) => x?.Key == y?.Key;
            public int GetHashCode(Box obj) => obj.Key.GetHashCode();
        }
    }

    public class AppConfigTests
    {
        [Fact]
        public void The_shipped_settings_point_every_api_at_the_local_servers()
        {
            // Pins the shipped settings: SKU IND, its version string, and every base address on
            // the loopback host; help and parts pages are built from the lowercase SKU name, and
            // the bundle scheme from the SKU.
            Assert.Equal(AppSku.IND, AppConfig.AppSku);
            Assert.Equal("9.3.3-30661", AppConfig.VersionAndBuildNumber);
            Assert.Equal("http://127.0.0.1:5080/trail/", AppConfig.TrailApiBaseUrl);
            Assert.Equal("http://127.0.0.1:5080/connectedvehicle/", AppConfig.ConnectedVehicleApiBaseUrl);
            Assert.Equal("http://127.0.0.1:5080/rcpsubscription/", AppConfig.RideCommandPlusSubscriptionApiBaseUrl);
            Assert.Equal("http://127.0.0.1:5080/oidc/logout?returnTo=", AppConfig.Auth0Logout.AbsoluteUri);
            Assert.Equal("http://127.0.0.1:5080/web/orv/help", AppConfig.GetHelpUrl(AppSku.ORV));
            Assert.Equal("http://127.0.0.1:5080/web/ind/parts", AppConfig.GetPartsCatalogUrl());
            Assert.Equal("ridecommand-slg", AppConfig.GetBundleUrlScheme(AppSku.SLG));
        }
    }

    public class TolerantEnumConverterTests
    {
        [Fact]
        public void Unknown_server_values_fall_back_instead_of_failing()
        {
            // Lowercase names and numeric values both parse; an unknown name falls back to Blue
            // for the plain enum and to null for the nullable one; serialising writes the name.
            Assert.Equal(EntityColor.Red, JsonConvert.DeserializeObject<EntityColor>("\"red\""));
            Assert.Equal(EntityColor.Red, JsonConvert.DeserializeObject<EntityColor>(((int)EntityColor.Red).ToString()));
            Assert.Equal(EntityColor.Blue, JsonConvert.DeserializeObject<EntityColor>("\"Ultraviolet\""));
            Assert.Null(JsonConvert.DeserializeObject<EntityColor?>("\"Ultraviolet\""));
            Assert.Equal("\"Red\"", JsonConvert.SerializeObject(EntityColor.Red));
        }
    }
}
