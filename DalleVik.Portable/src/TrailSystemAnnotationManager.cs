using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Dto.V1;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using Newtonsoft.Json;

namespace DalleVik.Portable
{
    public class TrailSystemAnnotationManager : AnnotationManagerBase<TrailSystem, TrailSystemAnnotation>, IEnableLogger, IMessenger
    {
        private TrailSystemRepository trailSystemRepository;
        private UserRepository userRepository;
        private ConfigurationRepository configRepository;
        private ILoginUIService loginService;
        private Task<Task> trailSystemCreateAndUpdate;
        private AuthenticationStateMachine authenticationStateMachine;

        // PIN images for actual trail (non-destination) systems (i.e. ones where people can ride)
        public static readonly string[] TrailSystemImages = { "PinTrailSystem.png", "PinTrailSystemOn.png" };
        public static readonly string[] PrivateRideParkImages = { "PinPrivate.png", "PinPrivateOn.png" };
        public static readonly string[] RoadRunnerImages = { "PinRoadRunner.png", "PinRoadRunnerOn.png" };
        public static readonly string[] FuntreksImages = { "PinFuntreks.png", "PinFuntreksOn.png" };

        // PIN images for events and Rensaren demo drives.
        public static readonly string[] DestinationRensarenImages ={"PinDestinationRensaren.png", "PinDestinationRensarenOn.png"};

        // ID of the special marker that shows the built-in seed data has been loaded.
        private static readonly Guid SpecialMarkerGuidKey = new Guid("48e73a32-72bb-4da7-b248-03422ad0f26d");

        private const int SpecialMarkerDisplayDelayMsec = 4000;

        public TrailSystemAnnotationManager (TrailSystemRepository trailSystemRepository,
            UserRepository userRepository, ConfigurationRepository configRepository,
            ILoginUIService loginService, AuthenticationStateMachine authenticationStateMachine)
        {
            this.trailSystemRepository = trailSystemRepository;
            this.userRepository = userRepository;
            this.configRepository = configRepository;
            this.loginService = loginService;
            this.authenticationStateMachine = authenticationStateMachine;

            // First create trail systems if necessary (seed)...
            this.trailSystemCreateAndUpdate = this.CreateTrailSystemsFromSeedData()
                // And then update existing trail systems from the server...
                .ContinueWith (_ => this.UpdateTrailSystems());

            this.trailSystemCreateAndUpdate.ContinueWith (t => {
                if (t.Exception != null) {
                    this.Log().WarnException ("Exception when bootstrapping trail system data", t.Exception);
                }
            });

            this.SubscribeOnMainThread<NavigateToMapItemDetailMessage>(async msg => {
                var trailSystemDrawerViewModel = msg.ViewModel as TrailSystemDrawerViewModel;
                if (trailSystemDrawerViewModel != null) {
                    await trailSystemDrawerViewModel.OnNavigatedToStatus;
                    this.MakeAnnotationActive (trailSystemDrawerViewModel.TrailSystem.Guid);
                } else if (msg.ViewModel is NoDrawerViewModel) {
                    this.DeactivateAnnotations();
                }
            });
        }

        protected override async Task RefreshAnnotations()
        {
            this.Log().Info("RefreshTrailSystemPins");

            if (AppConfig.AppSku == AppSku.GEM) {
                return;
            }

            await await this.trailSystemCreateAndUpdate;
            var trailSystems = await this.trailSystemRepository.GetAll();

            if (AppConfig.AppSku == AppSku.GEM) {
                trailSystems = trailSystems.Where(t => t.VehicleClasses.Contains (TrailSystem.TrailSystemVehicleClass.SNO));
            } else if (AppConfig.AppSku == AppSku.ORV) {
                trailSystems = trailSystems.Where(t => t.VehicleClasses.Any(vc => vc != TrailSystem.TrailSystemVehicleClass.SNO && vc != TrailSystem.TrailSystemVehicleClass.ORM));
            } else if (AppConfig.AppSku == AppSku.VIC || AppConfig.AppSku == AppSku.IND) {
                trailSystems = trailSystems.Where(t => t.VehicleClasses.Contains (TrailSystem.TrailSystemVehicleClass.ORM));
            }
                    
            this.MergeAnnotations(trailSystems);
        }

        protected override void DecorateAnnotation(TrailSystemAnnotation annotation, TrailSystem entity, bool isSelected)
        {
            var i = isSelected ? 1 : 0;
            var type = entity.TypeIndicator;
            switch (type)
            {
                case TrailSystem.TrailSystemType.All:
                case TrailSystem.TrailSystemType.TrailSystem:
                    annotation.PinImageName = TrailSystemImages[i];
                    break;
                case TrailSystem.TrailSystemType.PrivateRidePark:
                    annotation.PinImageName = PrivateRideParkImages[i];
                    break;
                case TrailSystem.TrailSystemType.RoadRunner:
                    annotation.PinImageName = RoadRunnerImages[i];
                    break;
                case TrailSystem.TrailSystemType.Funtreks:
                    annotation.PinImageName = FuntreksImages[i];
                    break;
                case TrailSystem.TrailSystemType.RzrDemoTour:
                case TrailSystem.TrailSystemType.SnowDemoTour:
                case TrailSystem.TrailSystemType.RzrEvent:
                case TrailSystem.TrailSystemType.SnowEvent:
                case TrailSystem.TrailSystemType.DestinationRensaren:
                    annotation.PinImageName = DestinationRensarenImages[i];
                    break;
            }
            annotation.TrailSystemType = type;
            annotation.PinImageOffsetY = isSelected ? 12 : 0;
        }

        private async Task CreateTrailSystemsFromSeedData()
        {
            if (AppConfig.AppSku == AppSku.GEM) {
                return;
            }

            if ((await this.trailSystemRepository.Get (SpecialMarkerGuidKey.ToString()).ConfigureAwait (false)) != null) {
                // Seed data has already been loaded.
                return;
            }

            await Task.Delay (SpecialMarkerDisplayDelayMsec);

            var sw = new Stopwatch();
            sw.Start();

            var assembly = typeof(TrailSystemAnnotationManager).GetTypeInfo().Assembly;

            var errors = new List<string>();

            var settings = new JsonSerializerSettings();
            settings.Error += (sender, args) => {
                errors.Add (args.ErrorContext.Error.Message);
                args.ErrorContext.Handled = true;
            };

            var trailSystems = new List<Task>();

            using (Stream stream = assembly.GetManifestResourceStream("DalleVik.Portable.Resources.Trailsystem.json"))
            using (StreamReader sr = new StreamReader(stream))
            using (JsonTextReader reader = new JsonTextReader(sr)) {
                var serializer = JsonSerializer.CreateDefault(settings);
                while (reader.Read()) {
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        TrailSystemDto item = serializer.Deserialize<TrailSystemDto>(reader);
                        trailSystems.Add (this.trailSystemRepository.Create (item.ConvertToTrailSystem()));
                    }
                }
            }

            // Report any errors.
            foreach (string error in errors) {
                LogHost.Default.Warn ("Trail system creation error: {0}", error);
            }

            // Add special marker. When present, it shows the seed data has been loaded.
            trailSystems.Add (this.trailSystemRepository.Create (new TrailSystem() {
                Guid = SpecialMarkerGuidKey
            }));

            await Task.WhenAll (trailSystems).ConfigureAwait (false);
            sw.Stop();

            LogHost.Default.Debug ($"Created trail systems from seed data in {sw.ElapsedMilliseconds:N0} msec");
        }

        private async Task UpdateTrailSystems()
        {
            #if GEM
            #else
            var trailSystemService = new TrailSystemServiceClient(userRepository, configRepository, loginService);

            // Update any server-side updates.
            var config = await configRepository.Get().ConfigureAwait (false);
            var lastUpdated = config.TrailSystemsLastUpdated;
            var trailSystems = await trailSystemService.Get (lastUpdated).ConfigureAwait (false);

            foreach (var ts in trailSystems) {
                await this.trailSystemRepository.Upsert(ts).ConfigureAwait (false);
            }

            await this.configRepository.Upsert (c => c.TrailSystemsLastUpdated = DateTime.UtcNow).ConfigureAwait (false);

            #endif
        }
    }
}
