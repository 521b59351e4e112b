/*
 * Holds the gallery for the selected vehicle: a fixed list of image file names for display and a
 * command to pick or take a new photo. AddPhotoCommand calls PickAndSetPhoto, which names the
 * photo after the vehicle's GuidKey plus a fresh GUID. The dialog service then obtains the photo
 * with the camera roll, file and graphics helpers. When a path comes back, SetPhoto runs a vehicle
 * synchronization through the synchronizer with SyncType.CVC.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Graphics;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Acr.UserDialogs;
using DalleVik.Portable.Services.Camera;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.PageModels
{
    public class VehicleGalleryPageModel : SelectedVehiclePageModel
    {
        private readonly ISynchronizer synchronizer;
        private CommandEx addPhotoCommand;
        private ICameraRollService cameraRollService;
        private FileHelpers fileHelpers;
        private GraphicsService graphicsService;
        private IUserDialogs dialogService;
        private ObservableCollection<string> imageCollection;

        public VehicleGalleryPageModel(
            IThreadInvocationHelper uIThreadInvocation,
            IAuthenticationService authenticationService,
            IGarageService garageService,
            ICameraRollService cameraRollService,
            FileHelpers fileHelpers,
            GraphicsService graphicsService,
            IUserDialogs dialogService,
            IEventHub eventHub,
            ISynchronizer synchronizer)
            : base(uIThreadInvocation, authenticationService, garageService, eventHub)
        {
            this.cameraRollService = cameraRollService;
            this.fileHelpers = fileHelpers;
            this.graphicsService = graphicsService;
            this.dialogService = dialogService;
            this.synchronizer = synchronizer;
            // The collection starts with five bundled image names. The ImageCollection setter
            // raises a change only when a different collection is assigned.
            ImageCollection = new ObservableCollection<string>
            {
                "BackgroundMiddle.jpg",
                "BackgroundTopographic.jpg",
                "BackgroundBottom.jpg",
                "BackgroundTop.jpg",
                "HomeTabDemo.jpg",
            };
        }

        public CommandEx AddPhotoCommand
        {
            get
            {
                // Created on first read and cached. The second delegate is the can-execute check,
                // which enables the command only while HasPhoto is false.
                return this.addPhotoCommand ?? (this.addPhotoCommand = new CommandEx(
                           async () =>
                           {
                               await PickAndSetPhoto().ConfigureAwait(true);
                           },
                           () =>
                           {
                               return !HasPhoto;
                           }));
            }
        }

        public bool HasPhoto
        {
            get
            {
                return true;
            }
        }

        public ObservableCollection<string> ImageCollection
        {
            get { return imageCollection; }
            set
            {
                if (Equals(ImageCollection, value))
                {
                    return;
                }

                imageCollection = value;
                this.RaisePropertyChanged(nameof(this.ImageCollection));
            }
        }

        private async Task HandleDone()
        {
            // Task.Delay(0) returns an already completed task, so this finishes at once.
            await Task.Delay(0).ConfigureAwait(true);
        }

        private async Task PickAndSetPhoto()
        {
            // The name is unique per attempt, in the form "{GuidKey}_{new GUID}.jpg". It is built
            // before the dialog so it can be passed in as the target name.
            string newPhotoName = $"{SelectedGarageMember.GuidKey}_{Guid.NewGuid()}.jpg";
            await HandleDone().ConfigureAwait(true);
            var photoFilePath = await this.dialogService.PickOrTakePhotoAsync(newPhotoName, this.cameraRollService, this.fileHelpers, this.graphicsService).ConfigureAwait(true);
            // Only proceeds when the dialog returned a non-blank path; a null or blank path leaves
            // the vehicle untouched.
            if (!string.IsNullOrWhiteSpace(newPhotoName) && !string.IsNullOrWhiteSpace(photoFilePath))
            {
                await SetPhoto(newPhotoName, photoFilePath).ConfigureAwait(true);
            }
        }

        private async Task SetPhoto(string fileName, string filePath)
        {
            // Runs a vehicle synchronization of type CVC and waits for it to finish before
            // returning.
            await this.synchronizer.Synchronize<Vehicle>(SyncType.CVC).ConfigureAwait(true);

            await Task.Delay(0).ConfigureAwait(true);
        }
    }
}
