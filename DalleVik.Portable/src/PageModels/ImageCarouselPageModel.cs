/*
 * Shows a set of images as a swipeable carousel starting at a given position, optionally with
 * deletion and a close button. Navigation arguments set the title, images, starting index, delete
 * callback and close-button flag. The page model watches its own property changes and re-raises
 * CanDelete and ShowCloseButton as dedicated events. Deletion is serialized through a mutex, and
 * the page navigates back once the last image is removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    public class ImageCarouselPageModel : PageModelBase
    {
        /// <summary>
        /// Guards DeleteImageCommand so overlapping taps delete one image at a time, each against
        /// the current Index.
        /// </summary>
        private readonly SafeMutex semaphore = new SafeMutex();

        public event EventHandler<bool> CanDeleteChanged;
        public event EventHandler<bool> ShowCloseChanged;

        /// <summary>
        /// Cached so the delete command is built once, unlike CloseCommand, which is rebuilt on
        /// every read.
        /// </summary>
        private CommandEx deleteCommand;
        private Func<ImageModel, Task> deleteAction;
        ObservableCollection<IndexImageSource> imageSourceList;
        int index;
        string title;
        bool showCloseButton;

        public ImageCarouselPageModel()
        {
            // Lets the class turn its own property notifications into the CanDeleteChanged and
            // ShowCloseChanged events.
            PropertyChanged += ImageCarouselPageModel_PropertyChanged;
        }

        public ObservableCollection<IndexImageSource> ImageSourceList
        {
            get => imageSourceList;
            set
            {
                if (Equals(ImageSourceList, value))
                    return;
                imageSourceList = value;

                // ImageCount is derived from this list, so it is notified along with it.
                RaisePropertyChanged(nameof(ImageCount));
                RaisePropertyChanged(nameof(ImageSourceList));
            }
        }

        public int Index
        {
            get => index;
            set
            {
                if (index == value)
                    return;
                index = value;
                RaisePropertyChanged(nameof(Index));
            }
        }

        /// <summary>
        /// Deletion is offered only when the navigation arguments supplied a delete callback.
        /// </summary>
        public bool CanDelete => deleteAction != null;

        public int ImageCount => ImageSourceList?.Count() ?? 0;

        public string Title
        {
            get => title;
            set
            {
                if (String.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public bool ShowCloseButton
        {
            get => showCloseButton;
            set
            {
                if (showCloseButton == value)
                {
                    return;
                }
                showCloseButton = value;
                RaisePropertyChanged(nameof(ShowCloseButton));
            }
        }

        public CommandEx DeleteImageCommand => deleteCommand ??= new CommandEx(async () =>
        {
            if (deleteAction == null)
            {
                return;
            }
            // Tracks whether the mutex was actually acquired, so the finally block releases only a
            // lock it holds.
            bool isLocked = false;
            try
            {
                isLocked = await semaphore.WaitAsync();
                // Deletes only when Index points at an existing image; either way, the empty check
                // below still runs.
                if (Index >= 0 && Index < ImageCount)
                {
                    var currentImage = ImageSourceList.ElementAt(Index);

                    // remove image from collection
                    ImageSourceList.RemoveAt(Index);


                    await deleteAction(currentImage.ImageModel);
                }

                // For example, deleting the only image leaves a count of 0 and the carousel closes
                // itself.
                if (ImageCount == 0)
                {
                    await GoBack();
                }
            }
            finally
            {
                if (isLocked)
                {
                    semaphore.Release();
                }
            }

            return;
        });

        public CommandEx CloseCommand
        {
            get => new CommandEx(async () =>
            {
                await GoBack();
            });
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // Other parameter types skip the setup and go straight to the base handler.
            var arguments = parameter as ImageCarouselArguments;
            if (arguments != null)
                await OnNavigatedTo(new PageModelNavigationEventArgs(arguments, PageModelNavigationMode.Forward, null));

            await base.OnNavigatingTo(parameter);
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            if (navEventArgs != null && navEventArgs.Parameter != null)
            {
                // Hard cast, so the parameter must be ImageCarouselArguments once it is non-null.
                var arguments = (ImageCarouselArguments)navEventArgs.Parameter;
                Title = arguments.Title;
                ImageSourceList = ConvertToIndexImageSource(arguments.Images);
                // Negative starting positions are clamped to the first image; for example, -1
                // becomes 0.
                Index = arguments.Index < 0 ? 0 : arguments.Index;
                deleteAction = arguments.DeleteAction;
                ShowCloseButton = arguments.ShowCloseButton;
                // Raised by hand because CanDelete has no setter; the self-subscription turns this
                // into CanDeleteChanged.
                RaisePropertyChanged(nameof(CanDelete));
            }
            return base.OnNavigatedTo(navEventArgs);
        }

        /// <summary>
        /// Each image is numbered by position and the final one is flagged. For example, three
        /// images get indices 0, 1 and 2, and only index 2 has IsLast set.
        /// </summary>
        private ObservableCollection<IndexImageSource> ConvertToIndexImageSource(IEnumerable<ImageModel> images)
        {
            int i = 0;
            var indexImageSources = new ObservableCollection<IndexImageSource>();
            foreach (var image in images)
            {
                var indexImageSource = new IndexImageSource
                {
                    ImageModel = image,
                    Index = i,
                    IsLast = images.Count() - 1 == i
                };

                indexImageSources.Add(indexImageSource);
                i++;
            }
            return indexImageSources;
        }

        void ImageCarouselPageModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties are forwarded as events, and each carries its current
            // value.
            if (e.PropertyName == nameof(CanDelete))
            {
                CanDeleteChanged?.Invoke(this, CanDelete);
            }
            else if (e.PropertyName == nameof(ShowCloseButton))
            {
                ShowCloseChanged?.Invoke(this, ShowCloseButton);
            }
        }
    }
}
