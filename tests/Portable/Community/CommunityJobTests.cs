/*
 * Each backend test starts the stub backend in this process on free loopback ports, points the
 * app's trail API at it and then runs the app's own service clients against it as one or more
 * signed-in riders: collections, the community feed, public events, shares, pictures, favorites
 * and comments. StartBackend returns a sign-in function that turns a rider name into a
 * token-bearing auth state, so one test can act as several riders and check what each of them
 * sees. The trail URL is static state, so each backend test reads it first and puts it back in
 * finally. Two tests start no backend: one drives an event page model built from fakes and feeds
 * it a repository update through the recorded hub subscription, and one builds a favorites row
 * from the cell template selector and reads its labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Collections;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Services.Favorites;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Storage;
using Xunit;
using Stand = DalleVik.Tests.Portable.Misc.MiscJobTests.Stand;

namespace DalleVik.Tests.Portable.Community;

/// <summary>Its tests point AppConfig's shared trail URL at their backend, so they run with the other backend tests, one at a time.</summary>
[Collection("BackendVehiclesJobTests")]
public class CommunityJobTests
{
    /// <summary>
    /// Binding to port 0 makes the OS choose an unused loopback port, which is read back and
    /// released so the backend can bind it itself.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        // LocalEndpoint holds the real port only after Start, which is why the listener is started
        // before it is read.
        var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Starts stubs/Backend on 127.0.0.1 and points the app's trail API at it; gives a sign-in for a rider.</summary>
    static async Task<Func<string, Task<IAuthStateService>>> StartBackend()
    {
        var port = FreePort();
        // Backend.Program.Main is static and non-public, so it is found by reflection on the
        // Backend assembly rather than called directly.
        var main = Assembly.Load("Backend").GetType("Backend.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        // The returned Task is the running backend and is never awaited, so the backend keeps
        // serving while the test runs; the broker also gets its own free port so it does not
        // collide with another backend started in this process.
        var run = (Task)main.Invoke(null, new object[] { new[] { $"--Port={port}", $"--Mqtt:Port={FreePort()}" } });
        var root = $"http://127.0.0.1:{port}";
        var http = new HttpClient();
        // The discovery document is polled every 100 ms, about 10 s at most: when i reaches 100,
        // or Main's task has already completed (a failed start), the filter no longer matches and
        // the HttpRequestException escapes instead of looping forever; a non-success status also
        // throws through EnsureSuccessStatusCode and is retried the same way.
        for (var i = 0; ; i++)
        {
            try { (await http.GetAsync(root + "/oidc/.well-known/openid-configuration")).EnsureSuccessStatusCode(); break; }
            catch (HttpRequestException) when (i < 100 && !run.IsCompleted) { await Task.Delay(100); }
        }
        // Every service client built after this call talks to this backend; the callers restore
        // the previous value in their finally blocks.
        AppConfig.Settings.TrailApiBaseUrl = root + "/trail/";
        return async rider =>
        {
            // A password grant that carries only the rider's name is enough for the stub's token
            // endpoint, so any new address becomes a new rider.
            var answer = await http.PostAsync(root + "/oidc/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = rider }));
            var token = JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString();
            var auth = new GroupRide.GroupRideJobTests.Auth();
            // Each call builds a new auth state holding only this access token, with fixed strings
            // for its other two arguments, so riders never share a session.
            auth.CurrentAuthenticatedUser.LogIn("refresh", token, "install");
            return auth;
        };
    }

    [Fact]
    public async Task ACollectionTheRiderCreatesComesBackInTheirCollectionsOnly()
    {
        var trail = AppConfig.Settings.TrailApiBaseUrl;
        try
        {
            var signIn = await StartBackend();
            // The rider's address gets a fresh Guid, so no earlier collection can belong to them
            // and GetAll must return exactly the one created here.
            var mine = new CollectionServiceClient(null, null, await signIn(Guid.NewGuid() + "@example.com"));
            var collection = new Collection { Guid = Guid.NewGuid(), Name = "Lake loop", Items = new List<CollectionItem>() };

            await mine.Create(collection);

            var listed = Assert.Single(await mine.GetAll());
            Assert.Equal((collection.Guid, "Lake loop"), (listed.Guid, listed.Name));
            // A second rider with a fresh address must list nothing, which shows the backend
            // scopes collections to the rider who created them.
            Assert.Empty(await new CollectionServiceClient(null, null, await signIn(Guid.NewGuid() + "@example.com")).GetAll());
        }
        finally
        {
            AppConfig.Settings.TrailApiBaseUrl = trail;
        }
    }

    [Fact]
    public async Task TheCommunityFeedListsARidersPostWithTheCollectionItSharesAndItsContents()
    {
        var trail = AppConfig.Settings.TrailApiBaseUrl;
        try
        {
            var signIn = await StartBackend();
            var rider = await signIn("rider@example.com");
            var beach = new Collection { Guid = Guid.NewGuid(), Name = "Beach", Items = new List<CollectionItem>() };
            // The outer collection's single item points at the beach collection by id with
            // EntityType.Collection, which is what GetCollectionContent resolves at the end of the
            // test.
            var collection = new Collection { Guid = Guid.NewGuid(), Name = "Lake loop", Items = new List<CollectionItem> { new() { Id = beach.Guid, EntityType = EntityType.Collection } } };
            await new CollectionServiceClient(null, null, rider).Create(beach);
            await new CollectionServiceClient(null, null, rider).Create(collection);
            var postId = Guid.NewGuid();
            // The post links the outer collection, so the feed entry must carry that collection as
            // its model.
            await Community(rider).CreateUserCommunityItem(new CommunityItemDto
            {
                Id = postId, Name = "Ride with us", Description = "Sunday morning",
                LinkedItem = new CommunityLinkedItemDto { Id = collection.Guid, EntityType = EntityType.Collection },
            });

            // Another rider reads page 1 of the feed, so the post must be visible to riders other
            // than its author; Assert.Single then requires it to be the only entry.
            var feed = await Community(await signIn("other@example.com")).GetActivityFeedItems(new ExploreFilterSet(), 1);

            var item = new ActivityListItem(Assert.Single(feed));
            // SharedByName must be the author's sign-in name, which is why this test uses fixed
            // addresses instead of Guid ones.
            Assert.Equal(("Ride with us", "Sunday morning", "rider@example.com"), (item.Name, item.Description, item.ActivityFeedItem.SharedByName));
            Assert.Equal((collection.Guid, "Lake loop"), (item.Model.Guid, item.Model.Name));
            // Page 2 must be empty, since the single post fills page 1.
            Assert.Empty(await Community(rider).GetActivityFeedItems(new ExploreFilterSet(), 2));
            // Reading the post's content for the outer collection yields its one item, the beach
            // collection, identified by its Guid.
            Assert.Equal(beach.Guid, Assert.Single(await Community(rider).GetCollectionContent(postId, null, collection.Guid)).Guid);
        }
        finally
        {
            AppConfig.Settings.TrailApiBaseUrl = trail;
        }
    }

    [Fact]
    public async Task APublicEventARiderSavesIsFoundByAnotherRidersSearch()
    {
        var trail = AppConfig.Settings.TrailApiBaseUrl;
        try
        {
            var signIn = await StartBackend();
            // The name carries a fresh Guid so the search by name can match only this event.
            var ride = new Event { Guid = Guid.NewGuid(), Name = "Sunday ride " + Guid.NewGuid(), Visibility = EventVisibility.Public, StartDate = DateTime.UtcNow.AddDays(1), Items = new List<CollectionItem>() };

            // Saving goes through Update; a different rider then searches, so only a Public event
            // can be found.
            await new EventServiceClient(null, await signIn(Guid.NewGuid() + "@example.com")).Update(ride);

            var found = Assert.Single(await new EventServiceClient(null, await signIn(Guid.NewGuid() + "@example.com")).GetPublicEvents(ride.Name, 10));
            Assert.Equal((ride.Guid, ride.Name, EventVisibility.Public), (found.Guid, found.Name, found.Visibility));
        }
        finally
        {
            AppConfig.Settings.TrailApiBaseUrl = trail;
        }
    }

    [Fact]
    public async Task ACollectionSharedByOneRiderOpensForAnotherThroughTheShare()
    {
        var trail = AppConfig.Settings.TrailApiBaseUrl;
        try
        {
            var signIn = await StartBackend();
            var rider = await signIn(Guid.NewGuid() + "@example.com");
            var collection = new Collection { Guid = Guid.NewGuid(), Name = "Lake loop", Items = new List<CollectionItem>() };
            await new CollectionServiceClient(null, null, rider).Create(collection);

            // The share request is built from the collection; the second rider opens it by both
            // the share's Guid and the collection's Guid.
            var share = await new ShareServiceClient(null, rider).Create(collection.ToShareRequest());

            var opened = await new ShareServiceClient(null, await signIn(Guid.NewGuid() + "@example.com")).GetExternalShareCollection(share.Guid, collection.Guid);
            // IsType fails unless the share resolves to a Collection, and it also hands back the
            // typed value for the name check.
            var shared = Assert.IsType<Collection>(opened);
            Assert.Equal((collection.Guid, "Lake loop"), (shared.Guid, shared.Name));
        }
        finally
        {
            AppConfig.Settings.TrailApiBaseUrl = trail;
        }
    }

    [Fact]
    public async Task APictureTheRiderUploadsIsServedFromTheAddressTheServerGivesBack()
    {
        var trail = AppConfig.Settings.TrailApiBaseUrl;
        try
        {
            var signIn = await StartBackend();
            var picture = new ImageModel { Guid = Guid.NewGuid(), Name = "ride.jpg", GeoCoordinate = new GeoCoordinate(60.39, 5.32) };
            var bytes = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };

            // The ImageServiceClient gets nulls for everything except the rider's sign-in; Post
            // returns the stored model, including the address the picture is served from.
            var posted = await new ImageServiceClient(null, null, null, await signIn(Guid.NewGuid() + "@example.com")).Post(picture, bytes);

            Assert.Equal(picture.Guid, posted.Guid);
            // The address is read with a fresh HttpClient that sends no token, and the bytes must
            // come back exactly as they were posted.
            Assert.Equal(bytes, await new HttpClient().GetByteArrayAsync(posted.ImageUrl));
        }
        finally
        {
            AppConfig.Settings.TrailApiBaseUrl = trail;
        }
    }

    /// <summary>A favorited event is still listed once the favorites' cached collection and contents have aged out (30 minutes).</summary>
    [Fact]
    public async Task AFavoritedEventIsStillListedAfterTheFavoritesCacheAgesOut()
    {
        var trail = AppConfig.Settings.TrailApiBaseUrl;
        try
        {
            var rider = await (await StartBackend())(Guid.NewGuid() + "@example.com");
            var ride = new Event { Guid = Guid.NewGuid(), Name = "Sunday ride", StartDate = DateTime.UtcNow.AddDays(1), Items = new List<CollectionItem>() };
            await new EventServiceClient(null, rider).Update(ride);
            // In-memory caches stand in for the favorites' cached collections and contents.
            var contents = new InMemoryDataCache<CollectionContents>();
            var collections = new InMemoryDataCache<Collection>();
            var favorites = new FavoritesService(new FavoritesServiceClient(null, null, rider), contents, collections, new EntityTypeProcessorService());
            await favorites.UpsertFavorite(ride);
            // Clearing both caches after the upsert leaves the service with nothing cached, as
            // after the 30-minute expiry, so GetFavoriteableEvents has to fetch the favorites
            // through the client again.
            contents.Clear();
            collections.Clear();

            var listed = await favorites.GetFavoriteableEvents();

            Assert.Equal(ride.Guid, Assert.Single(listed).TModelBase.Guid);
        }
        finally
        {
            AppConfig.Settings.TrailApiBaseUrl = trail;
        }
    }

    /// <summary>An event opened from the favorites through a share stays favorited and keeps its share when an update of it is saved while it is shown.</summary>
    [Fact]
    public async Task AnUpdatedFavoritedSharedEventStaysFavoritedAndSharedOnItsPage()
    {
        TinyIoC.TinyIoCContainer.Current.Register(Acr.UserDialogs.UserDialogs.Instance);
        var (ride, shareId) = (new Event { Guid = Guid.NewGuid(), Name = "Sunday ride" }, Guid.NewGuid());
        // Fakes come from RideRecordingJobTests; each (name, answer) pair scripts what a named
        // member returns, and here only IEventService.GetEvent is scripted, returning the moved
        // name.
        static T Fake<T>(params (string Name, object Answer)[] answers) => Rides.RideRecordingJobTests.Fake<T>(answers);
        var hub = Fake<DalleVik.Portable.Common.Events.IEventHub>();
        var model = new SingleEventViewPageModel(hub, Fake<IEventService>(("GetEvent", Task.FromResult(new Event { Guid = ride.Guid, Name = "Sunday ride, moved" }))),
            Fake<IFavoritesService>(), Fake<IReshareService<Event>>(), Fake<Acr.UserDialogs.IUserDialogs>(), Fake<IAuthenticationService>(), Fake<IEntityTypeProcessorService>(),
            Fake<IExternalShareService>(), Fake<DalleVik.Portable.Controllers.IMainMapController>(), Fake<IThreadInvocationHelper>());
        // OnNavigatedTo is non-public on PageModelBase, so it is invoked by reflection with the
        // parameter a navigation from the favorites would pass: the ride already favorited and
        // carrying a share id.
        await (Task)typeof(PageModelBase).GetMethod("OnNavigatedTo", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(model, new object[] { new PageModelNavigationEventArgs(new FavoriteableItem<Event>(ride) { IsFavorited = true, ShareId = shareId }, PageModelNavigationMode.Forward) });

        ((Stand)(object)hub).Calls.SelectMany(c => c.Args).OfType<Action<RepositoryUpdatedMessage<Event>>>().Last()(new RepositoryUpdatedMessage<Event>(RepositoryOperation.Update, ride.Guid));

        // On the line above, the hub fake's recorded calls give back the page model's handler for
        // RepositoryUpdatedMessage<Event>, the last such action passed to it, which is called by
        // hand with an Update for the ride; the model must show the reloaded name while
        // IsFavorited and ShareId carry over from the navigation.
        Assert.Equal(("Sunday ride, moved", true, (Guid?)shareId), (model.Event.TModelBase.Name, model.Event.IsFavorited, model.Event.ShareId));
    }

    /// <summary>The favorites list (FavoritesPage, through ModelToCellDataTemplateSelector) gives a favorited geofence the geofence's row, which shows its name.</summary>
    [Fact]
    public void AFavoritedGeofencesRowInTheFavoritesListShowsItsName()
    {
        // Xamarin.Forms has to be initialised before any cell or label can be created; the Bundle
        // passed is null.
        Xamarin.Forms.Forms.Init(new Android.App.Application(), null);
        var container = TinyIoC.TinyIoCContainer.Current;
        container.Register<Android.Content.Context>(new Android.App.Application());
        container.Register<IThreadInvocationHelper, ThreadInvocationHelper>();
        container.Register<IXamarinEssentialsService, XamarinEssentialsService>();
        container.Register<Acr.XamForms.Mobile.IO.IFileSystem, Acr.XamForms.Mobile.IO.FileSystemImpl>();
        container.Register<DalleVik.Portable.Graphics.GraphicsService, DalleVik.Droid.DroidGraphicsService>();
        var favorite = new FavoritedItem(new Geofence { Name = "Home field" });

        // The selector picks a template from the wrapped geofence, and CreateContent builds the
        // ViewCell; its bindings only resolve once BindingContext is set on the next line.
        var row = (Xamarin.Forms.ViewCell)new DalleVik.Portable.Converters.ModelToCellDataTemplateSelector().SelectTemplate(favorite, null).CreateContent();
        row.BindingContext = favorite;

        // The geofence's name must appear on one of the labels under the row's view, which shows
        // the row's binding reached the geofence.
        Assert.Contains("Home field", DalleVik.Tests.Portable.Vehicle.GarageTests.All(row.View).OfType<Xamarin.Forms.Label>().Select(l => l.Text));
    }

    /// <summary>A post's comments and their replies reach the riders who read it with their ids, which a reply or an edit names. The post is deleted again, as the feed tests expect only their own.</summary>
    [Fact]
    public async Task APostsCommentsReachOtherRidersWithTheirIds()
    {
        var trail = AppConfig.Settings.TrailApiBaseUrl;
        try
        {
            var signIn = await StartBackend();
            var (postId, commentId, replyId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            // The reply names its parent comment through ParentId, and the test later checks that
            // both ids reach the reader.
            var reply = new CommunityComment { Guid = replyId, ParentId = commentId, RiderId = "other", Comment = "Me too" };
            var mine = new CommunityServiceClient(null, new UserProfileDetail(), null, await signIn(Guid.NewGuid() + "@example.com"));
            await mine.Put(new ActivityFeedItem
            {
                Guid = postId, Name = "Ride with us",
                CommunityContent = new CommunityContent { Comments = new[] { new CommunityComment { Guid = commentId, RiderId = "rider", Comment = "Count me in", Replies = new[] { reply } } } },
            });

            // A different rider reads the post, so the comment and reply ids must survive the
            // backend's storage and serialization.
            var post = await new CommunityServiceClient(null, new UserProfileDetail(), null, await signIn(Guid.NewGuid() + "@example.com")).Get(postId);
            // The post is deleted before any assertion runs, so a failing check here still leaves
            // no post behind for the feed tests.
            await mine.DeleteModel(post);

            var comment = Assert.Single(post.CommunityContent.Comments);
            // Assert.Single on both levels requires exactly one comment with exactly one reply,
            // matched by their Guids.
            Assert.Equal((commentId, replyId), (comment.Guid, Assert.Single(comment.Replies).Guid));
        }
        finally
        {
            AppConfig.Settings.TrailApiBaseUrl = trail;
        }
    }

    /// <summary>
    /// A new CommunityService is built on each call for the given rider, with nulls for its other
    /// three dependencies.
    /// </summary>
    static CommunityService Community(IAuthStateService auth) =>
        new(new CommunityServiceClient(null, new UserProfileDetail(), null, auth), null, null, null);
}
