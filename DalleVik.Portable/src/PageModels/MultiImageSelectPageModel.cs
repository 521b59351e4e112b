/*
 * Lets the user pick camera-roll photos taken around a ride's time window and attach them to that
 * ride. Navigation passes in a RideRecording, and AssignRide works out the window on a background
 * thread. It loads the matching photos sorted by timestamp and preselects those already on the
 * ride; if none are found, it falls back to the system photo picker. The done step downsamples the
 * selection, adds it to the ride, saves and synchronizes the ride, then navigates back. One
 * loading dialog is shared by every step, and isAddingImagesToRide makes it reappear if the page
 * comes back mid-add.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Camera;
using DalleVik.Portable.Synchronizer2;
using Xamarin.Essentials;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Page model for the multi-image picker; the ride it edits must be assigned through navigation
    /// before DoneCommand can succeed, since AddImages dereferences ride.
    /// </summary>
    public class MultiImageSelectPageModel : PageModelBase
    {
        private readonly IRideService rideService;
        private readonly ICameraRollService cameraRollService;
        private readonly IImageService imageService;
        private readonly IUserDialogs dialogService;
        private readonly ISynchronizer synchronizer;
        private readonly IThreadInvocationHelper threadHelper;
        
        private CommandEx cancelCommand;
        private ObservableCollection<ImageModel> localImages;
        private ObservableCollection<ImageModel> selectedImages;
        private RideRecording ride;
        /// <summary>
        /// True only while AddImages runs, including after it throws up to its finally; OnAppearing
        /// reads it to restore the dialog.
        /// </summary>
        private bool isAddingImagesToRide;
        /// <summary>
        /// Created once in the constructor and reused by DoneCommand, SeeAllCommand and
        /// OnAppearing, so Show and Hide always act on the same dialog.
        /// </summary>
        private IProgressDialog loadingDialog;

        /// <summary>
        /// Becomes true once AssignRide has loaded the camera-roll images; it stays false if no
        /// time window could be derived.
        /// </summary>
        private bool finishedLoadingImages;
        public bool FinishedLoadingImages
        {
            get => finishedLoadingImages;
            set
            {
                if (finishedLoadingImages == value)
                    return;

                finishedLoadingImages = value;
                RaisePropertyChanged();
            }
        }

        private bool isPagePresentedModally = true;

        public bool IsPagePresentedModally
        {
            get => isPagePresentedModally;
            set
            {
                if (isPagePresentedModally == value)
                    return;

                isPagePresentedModally = value;
                RaisePropertyChanged();
            }
        }

        public MultiImageSelectPageModel(IRideService rideService, ICameraRollService cameraRollService, IImageService imageService, 
            ISynchronizer synchronizer, IUserDialogs dialogService, IThreadInvocationHelper threadHelper)
        {
            this.rideService = rideService;
            this.cameraRollService = cameraRollService;
            this.imageService = imageService;
            this.synchronizer = synchronizer;
            this.dialogService = dialogService;
            this.threadHelper = threadHelper;

            // Assigned through the property so DoneText is announced; the field it sets is the one
            // the next lines subscribe to.
            SelectedImages = new ObservableCollection<ImageModel>();
            localImages = new ObservableCollection<ImageModel>();
            
            // Keeps the count in DoneText current as images are added or removed.
            selectedImages.CollectionChanged += SelectedImages_CollectionChanged;

            // Created hidden; it is shown only around loading or adding work.
            loadingDialog = dialogService.Loading();
            
            cancelCommand = new CommandEx(async () =>
                await GoBack(false));
        }

        void SelectedImages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove refresh DoneText; a Reset or Replace leaves the bound text
            // unchanged until the next Add or Remove.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
                RaisePropertyChanged(nameof(DoneText));
        }

        public ObservableCollection<ImageModel> ImageCollection => localImages;

        public CommandEx CancelCommand => cancelCommand;

        /// <summary>
        /// Each read of this property builds a new command. Any exception from AddImages becomes a
        /// generic alert, and the dialog is hidden on both paths.
        /// </summary>
        public CommandEx DoneCommand => new CommandEx(async () =>
                                               {
                                                   loadingDialog.Show();

                                                   try { await AddImages(); }
                                                   catch
                                                   {
                                                       dialogService.Alert(StringResources.SomethingWentWrong,
                                                           StringResources.TryAgainLater,
                                                           StringResources.OkButtonText);
                                                   }

                                                   loadingDialog.Hide();
                                               });

        /// <summary>
        /// Opens the system picker for a single photo; a null result means the user cancelled. A
        /// chosen photo gets its EXIF location and is added to the selection. The done step runs
        /// whether or not a photo was chosen. Exceptions from the picker skip it but still hide the
        /// dialog.
        /// </summary>
        public CommandEx SeeAllCommand => new CommandEx(async () =>
                                               {
                                                   try
                                                   {
                                                       FileResult image = await MediaPicker.PickPhotoAsync();
                                                       if (image != null)
                                                       {
                                                           loadingDialog.Show();

                                                           ImageModel img = new ImageModel { ImagePath = image.FullPath };
                                                           var location =
                                                               imageService.GetImageGeoLocationFromExif(
                                                                   (image.FullPath));
                                                           img.GeoCoordinate = location;
                                                           SelectedImages.Add(img);
                                                       }
                                                   }
                                                   finally
                                                   {
                                                       loadingDialog.Hide();
                                                   }

                                                   await DoneCommand.ExecuteAsync();
                                               });

        /// <summary>
        /// With three selected images this reads as DoneString followed by " (3)".
        /// </summary>
        public string DoneText => $"{StringResources.DoneString} ({SelectedImages.Count})";

        public ObservableCollection<ImageModel> SelectedImages
        {
            get => selectedImages;
            set
            {
                // ObservableCollection does not override Equals, so only assigning the same
                // instance is skipped.
                if (Equals(SelectedImages, value)) 
                    return;

                selectedImages = value;
                RaisePropertyChanged(nameof(DoneText));
                RaisePropertyChanged();
            }
        }
    
        public override Task OnAppearing()
        {
            // If the page reappears while AddImages is still working, for example after the photo
            // picker closes, the dialog is shown again unless it is already visible.
            if (isAddingImagesToRide && !loadingDialog.IsShowing) loadingDialog.Show();
            return base.OnAppearing();
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // Only a RideRecording parameter starts image loading; any other parameter is passed
            // to the base unchanged.
            if (parameter is RideRecording riderec)
                AssignRide(riderec);

            await base.OnNavigatingTo(parameter);
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Second entry point for the same ride assignment, used when the ride arrives through
            // the navigation event arguments.
            if (navEventArgs != null && navEventArgs.Parameter != null)
            {
                if (navEventArgs.Parameter is RideRecording riderec)
                    AssignRide(riderec);
            }
            return base.OnNavigatedTo(navEventArgs);
        }

        private void AssignRide(RideRecording rideRecording)
        {
            // Set synchronously so AddImages can use the ride even before the background load
            // finishes.
            ride = rideRecording;

            threadHelper.InvokeOnBackgroundThread(async () =>
            {
                DateTime gatherRelevantStartDate;
                // List.Find returns null when no event of that kind exists, which the checks below
                // handle; Item2 holds the event time.
                var startEvent = ride.RideEventTimestamps.Find(stamp => stamp.Item1 == RideRecording.RideEvent.Start);
                var stopEvent = ride.RideEventTimestamps.Find(stamp => stamp.Item1 == RideRecording.RideEvent.Stop);
                // Start time precedence: the recorded start, else the stop minus the active
                // length, else the creation date. For example, a stop at 14:00 with 2 hours active
                // gives 12:00. If none apply, loading stops and FinishedLoadingImages stays false.
                if (startEvent is object && startEvent.Item2 != DateTime.MinValue)
                    gatherRelevantStartDate = startEvent.Item2;
                else if (stopEvent is object && stopEvent.Item2 != DateTime.MinValue && ride.ActiveLengthTime != TimeSpan.MinValue)
                    gatherRelevantStartDate = stopEvent.Item2 - ride.ActiveLengthTime;
                else if (ride.CreationDate.HasValue && ride.CreationDate != DateTime.MinValue)
                    gatherRelevantStartDate = ride.CreationDate.Value;
                else
                    return;
                DateTime gatherRelevantStopDate;
                // Stop time precedence mirrors the start. A ride with only a creation date of
                // 08:00 gets 20:00, and the one-hour padding below widens the query to 07:00 to
                // 21:00.
                if (stopEvent is object && stopEvent.Item2 != DateTime.MinValue)
                    gatherRelevantStopDate = stopEvent.Item2;
                else if (startEvent is object && startEvent.Item2 != DateTime.MinValue && ride.ActiveLengthTime != TimeSpan.MinValue)
                    gatherRelevantStopDate = startEvent.Item2 + ride.ActiveLengthTime;
                else if (ride.CreationDate.HasValue && ride.CreationDate != DateTime.MinValue)
                    gatherRelevantStopDate = ride.CreationDate.Value.AddHours(12);
                else
                    return;
                // Replaces the field with a new collection ordered oldest first; bindings see it
                // only after the ImageCollection change notification further down.
                localImages = new ObservableCollection<ImageModel>((await cameraRollService.GetImagesAsync(gatherRelevantStartDate.AddHours(-1),
                     gatherRelevantStopDate.AddHours(1))).OrderBy(img => img.TimeStamp));
                
                foreach (var localImage in localImages)
                {
                    // Preselects camera-roll images whose path equals a path already stored on the
                    // ride.
                    if (ride != null && ride.Images != null && ride.Images.Any() && ride.Images.Any(img => img.ImagePath == localImage.ImagePath))
                        selectedImages.Add(localImage);
                }

                FinishedLoadingImages = true;
                RaisePropertyChanged(nameof(ImageCollection));

                // An empty window sends the user straight to the system picker, which must be
                // opened on the main thread.
                if (localImages == null || localImages.Count <= 0)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await SeeAllCommand.ExecuteAsync();
                    });
                }
            }).Forget();
        }

        private async Task AddImages()
        {
            isAddingImagesToRide = true;
            try
            {
                // Downsampled copies are what get stored on the ride, not the original camera-roll
                // paths.
                var imageDownSamplePaths = imageService.GetDownsampledImagePaths(selectedImages).ToList();
                await imageService.DownsampleImages(imageDownSamplePaths);
                foreach (var image in imageDownSamplePaths)
                    ride.Images.Add(image);

                // The ride is saved locally with the new paths before synchronization is
                // attempted.
                await rideService.UpdateRide(ride);

                try
                {
                    (await synchronizer.Synchronize<RideRecording>(ride.Guid, SyncType.CVC, true)).ThrowExceptionFor<ContentRejectedException>();
                    await rideService.AddImagesToRide(ride, selectedImages.ToList());
                }
                catch (ContentRejectedException)
                {
                    // On rejection the user is alerted, but the paths already added to ride.Images
                    // and saved by UpdateRide stay in place.
                    var message = GenerateObjectionableContentMessage(ContentFilterType.Images, ContentRejectedReasonType.ContainsProfanity);
                    dialogService.Alert(message, StringResources.ObjectionableContentTitle, StringResources.OkButtonText);
                }
            }
            finally
            {
                // Cleared even on failure; exceptions other than a content rejection reach
                // DoneCommand's alert and skip the navigation below.
                isAddingImagesToRide = false;
            }

            // Reached after success or a handled rejection, so the page closes in both cases.
            await GoBack(false);
        }
    }
}
