/*
 * Backs the first page of creating or editing an event: title, start and end date and time,
 * visibility, cover image, extra images and location. Each property setter writes its change into
 * the Event model as the user edits, but only once an Event is present. Assigning Event does the
 * reverse: it fills the backing fields directly, with no per-property notifications.
 * OnNavigatingTo routes into OnNavigatedTo, which takes the event to edit, a map coordinate, or
 * creates a new private event. NextCommand validates and passes the event on to the details page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Map;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Camera;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class CreateEventInfoPageModel : PageModelBase
    {
        private readonly IFeatureService featureService;
        private readonly INavigationService navigationService;
        private readonly ICameraRollService cameraRollService;
        private readonly IGeocodeService geocodingService;
        private readonly IUserDialogs userDialogs;
        private CommandEx selectCoverImageCommand;
        private CommandEx selectAdditionalImagesCommand;
        private CommandEx selectLocationCommand;

        /// <summary>
        /// Date and time are kept apart here, with the date at local midnight and the time as a
        /// time of day, and are joined only when written into Event.
        /// </summary>
        private string eventTitle;
        private DateTime? startDate = null;
        private TimeSpan? startTime = null;
        private DateTime? endDate = null;
        private TimeSpan? endTime = null;
        private ImageSource coverImageSource;
        private ObservableCollection<ImageModel> additionalImages;
        private ILatLon coordinate;
        private Event eventModel;
        /// <summary>
        /// Set by NextCommand to whether the event has a cover image, and passed on to the details
        /// page.
        /// </summary>
        private bool coverImgUpdated = false;
        private CommandEx showSearchPageCommand;

        private string selectedLocationAddress;

        /// <summary>
        /// The NextCommand sets these validation flags; the matching date and time setters clear
        /// them again.
        /// </summary>
        private bool isNotValidStartDate;
        private bool isNotValidStartTime;
        private bool isNotValidEndDate;
        private bool isNotValidEndTime;

        public CreateEventInfoPageModel(ICameraRollService cameraRollService, IGeocodeService geocodingService, IUserDialogs userDialogs, IFeatureService featureService, INavigationService navigationService)
        {
            this.cameraRollService = cameraRollService;
            this.geocodingService = geocodingService;
            this.userDialogs = userDialogs;
            this.featureService = featureService;
            this.navigationService = navigationService;

            // Assigned through the setter so that the change handler is attached; Event is still
            // null here, so Event.Images is not touched.
            AdditionalImages = new ObservableCollection<ImageModel>();
        }

        private string searchText = String.Empty;
        public String SearchText
        {
            get { return searchText; }
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal)) return;
                searchText = value;
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        private List<SearchResult> searchResults = new List<SearchResult>();
        public List<SearchResult> SearchResults
        {
            get { return searchResults; }
            set
            {
                // List does not override Equals, so this compares references, and only a different
                // list instance raises a notification.
                if (object.Equals(SearchResults, value)) return;
                searchResults = value;
                RaisePropertyChanged(nameof(SearchResults));
            }
        }

        public bool IsNotValidTitle
        {
            get
            {
                // Only an empty string counts as invalid, so a null title passes; NextCommand
                // turns null into empty before it checks.
                if (EventTitle == string.Empty)
                    return true;
                return false;
            }
        }

        public bool IsNotValidStartDate
        {
            get { return isNotValidStartDate; }
            set
            {
                if (isNotValidStartDate == value) return;
                isNotValidStartDate = value;
                RaisePropertyChanged(() => IsNotValidStartDate);
            }
        }

        public bool IsNotValidStartTime
        {
            get { return isNotValidStartTime; }
            set
            {
                if (isNotValidStartTime == value) return;
                isNotValidStartTime = value;
                RaisePropertyChanged(() => IsNotValidStartTime);
            }
        }

        public bool IsNotValidEndDate
        {
            get { return isNotValidEndDate; }
            set
            {
                if (isNotValidEndDate == value) return;
                isNotValidEndDate = value;
                RaisePropertyChanged(() => IsNotValidEndDate);
            }
        }

        public bool IsNotValidEndTime
        {
            get { return isNotValidEndTime; }
            set
            {
                if (isNotValidEndTime == value) return;
                isNotValidEndTime = value;
                RaisePropertyChanged(() => IsNotValidEndTime);
            }
        }

        public bool IsNotValidAddress
        {
            get
            {
                // The location is missing only when the address text is exactly empty and there is
                // no coordinate, or only a zero one. A null address passes, which NextCommand
                // normalizes.
                if (SelectedLocationAddress == string.Empty)
                {
                    if (Coordinate == null || Coordinate.IsZero()) return true;
                }
                return false;
            }
        }

        public string SelectedLocationAddress
        {
            get { return selectedLocationAddress; }
            set
            {
                if (string.Equals(selectedLocationAddress, value, StringComparison.Ordinal)) return;
                selectedLocationAddress = value;
                // IsNotValidAddress is computed from this value, so bindings to it must refresh as
                // well.
                RaisePropertyChanged(() => IsNotValidAddress);
                RaisePropertyChanged(() => SelectedLocationAddress);
            }
        }

        public string EventTitle
        {
            get { return eventTitle; }
            set
            {
                if (string.Equals(eventTitle, value, StringComparison.Ordinal)) return;
                eventTitle = value;
                RaisePropertyChanged(() => IsNotValidTitle);
                RaisePropertyChanged(() => EventTitle);

                // Keeps the model's name in step with the edited title.
                if (Event != null)
                    Event.Name = value;
            }
        }

        public Event Event
        {
            get { return eventModel; }
            set
            {
                if (object.Equals(eventModel, value)) return;
                eventModel = value;

                // IsPublic is read straight from Event, so its bindings change with the model.
                RaisePropertyChanged(() => IsPublic);

                RaisePropertyChanged(() => Event);

                // Clearing the event resets the backing fields without notifications; only
                // SelectedLocationAddress goes through its setter.
                if (value == null)
                {
                    eventTitle = null;
                    startDate = null;
                    startTime = null;
                    endDate = null;
                    endTime = null;
                    coordinate = null;
                    coverImageSource = null;
                    additionalImages = null;
                    SelectedLocationAddress = null;
                }
                else
                {
                    // Fields are written directly so the setters do not write the same values back
                    // into Event. A start stored as local 18:30 becomes a midnight date and a time
                    // of 18:30.
                    eventTitle = value.Name;
                    var startDateTimeLocal = value.StartDate.ToLocalTime();
                    startDate = new DateTime(startDateTimeLocal.Year, startDateTimeLocal.Month, startDateTimeLocal.Day);
                    startTime = startDateTimeLocal.TimeOfDay;
                    var endDateTimeLocal = value.EndDate?.ToLocalTime();
                    // A null EndDate leaves both end fields null.
                    endDate = value.EndDate != null ? new DateTime(endDateTimeLocal.Value.Year, endDateTimeLocal.Value.Month, endDateTimeLocal.Value.Day) : (DateTime?)null;
                    endTime = endDateTimeLocal?.TimeOfDay;
                    IsPublic = value.Visibility == EventVisibility.Public;
                    coordinate = value.GeoCoordinate;

                    if (value.CoverImage != null)
                    {
                        // ImagePath wins over ImageUrl. The string goes through Xamarin.Forms'
                        // implicit conversion to ImageSource.
                        if (value.CoverImage.ImagePath != null)
                        {
                            coverImageSource = value.CoverImage.ImagePath;
                        }
                        else if (value.CoverImage.ImageUrl != null)
                        {
                            coverImageSource = value.CoverImage.ImageUrl;
                        }
                    }

                    if (value.Images != null)
                    {
                        // The model's list is copied into a new collection and the handler is
                        // attached. If Images is null, the previous collection stays.
                        additionalImages = new ObservableCollection<ImageModel>(value.Images);
                        additionalImages.CollectionChanged += AdditionalImages_CollectionChanged;
                    }

                    // Address fields change only when the model has formatted address text;
                    // otherwise the earlier values remain.
                    if (!string.IsNullOrEmpty(value.Address?.AddressFormatted))
                    {
                        Address = value.Address;
                        SelectedLocationAddress = Address?.AddressFormatted;
                    }
                }
            }
        }

        public DateTime? StartDate
        {
            get { return startDate; }
            set
            {
                if (Equals(startDate, value)) return;

                startDate = value;

                if (StartDate != null)
                {
                    IsNotValidStartDate = false;

                    // Written only when both parts exist; clearing the date leaves Event.StartDate
                    // as it was. The date has an unspecified Kind, so ToUniversalTime treats it as
                    // local. At UTC+2, local midnight becomes 22:00 UTC of the day before; adding
                    // 18:30 gives 16:30 UTC, which is local 18:30.
                    if (Event != null && StartTime != null)
                        Event.StartDate = StartDate.Value.ToUniversalTime().Add(StartTime.Value);
                }

                RaisePropertyChanged(() => StartDate);
            }
        }

        public TimeSpan? StartTime
        {
            get { return startTime; }
            set
            {
                if (Equals(startTime, value)) return;

                startTime = value;

                if (StartTime != null)
                {
                    IsNotValidStartTime = false;

                    if (Event != null && StartDate != null)
                        Event.StartDate = StartDate.Value.ToUniversalTime().Add(StartTime.Value);
                }
                RaisePropertyChanged(() => StartTime);
            }
        }

        public DateTime? EndDate
        {
            get { return endDate; }
            set
            {
                if (Equals(endDate, value)) return;
                endDate = value;

                // Any change to the end date clears its error flag, including setting it to null.
                IsNotValidEndDate = false;

                if (EndDate != null)
                {
                    // This defaults the end to one hour after the start: 18:30 gives 19:30. The
                    // EndTime setter also writes Event.EndDate. TimeSpan does not wrap, so a 23:30
                    // start gives 1.00:30, and the end then lands at 00:30 on the next day.
                    if (StartTime != null && StartDate != null && EndTime == null)
                        EndTime = StartTime.Value.Add(TimeSpan.FromHours(1.0));

                    if(Event != null && EndTime != null)
                        Event.EndDate = EndDate.Value.ToUniversalTime().Add(EndTime.Value);
                }
                else if (Event != null)
                {
                    // Clearing the end date removes the end from the model. Clearing only the end
                    // time does not.
                    Event.EndDate = null;
                }

                RaisePropertyChanged(() => EndDate);
            }
        }

        public TimeSpan? EndTime
        {
            get { return endTime; }
            set
            {
                if (Equals(endTime, value)) return;

                endTime = value;

                IsNotValidEndTime = false;

                // If a time is picked before an end date, the end date defaults to the start date.
                // That setter finds endTime already set, so it does not apply its one-hour
                // default.
                if (EndTime != null && EndDate == null && StartDate != null)
                    EndDate = StartDate;

                if (EndTime != null && Event != null && EndDate != null)
                    Event.EndDate = EndDate.Value.ToUniversalTime().Add(EndTime.Value);

                RaisePropertyChanged(() => EndTime);
            }
        }

        public ImageSource CoverImageSource
        {
            get { return coverImageSource; }
            set
            {
                if (Equals(coverImageSource, value)) return;

                coverImageSource = value;

                // Notifies the cached command so bindings that depend on it are evaluated again.
                RaisePropertyChanged(() => SelectCoverImageCommand);
                RaisePropertyChanged(() => CoverImageSource);

                if (Event != null)
                {
                    if (CoverImageSource != null)
                    {
                        // Both URI and file sources are stored as ImagePath. Other ImageSource
                        // types leave Event.CoverImage unchanged.
                        if (CoverImageSource is UriImageSource uriSrc)
                            Event.CoverImage = new ImageModel { ImagePath = uriSrc.Uri.OriginalString };
                        else if (CoverImageSource is FileImageSource fileSrc)
                            Event.CoverImage = new ImageModel { ImagePath = fileSrc.File };
                    }
                    else
                    {
                        Event.CoverImage = null;
                    }
                }
            }
        }

        public bool IsPublic
        {
            // Without an event this always reads false, so the setter cannot change anything
            // except raise a notification.
            get { return Event != null && Event.Visibility == EventVisibility.Public; }
            set
            {
                if (IsPublic == value) return;

                if (Event != null)
                    Event.Visibility = value ? EventVisibility.Public : EventVisibility.Private;

                RaisePropertyChanged(() => IsPublic);
            }
        }

        public Address Address
        {
            get => address;
            set
            {
                if (Equals(address, value)) return;
                address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        public ILatLon Coordinate
        {
            get { return coordinate; }
            set
            {
                if (Equals(coordinate, value)) return;
                
                coordinate = value;
                
                RaisePropertyChanged(() => IsNotValidAddress);
                RaisePropertyChanged(() => SelectLocationCommand);
                RaisePropertyChanged(() => Coordinate);

                if (Event != null)
                    Event.GeoCoordinate = value != null ? new GeoCoordinate(value) : default;

                // A usable coordinate with no Address empties the address text, which still leaves
                // IsNotValidAddress false. When an Address is already set, its text is kept.
                if (value != null && !value.IsZero() && Address == null)
                {
                    Address = null;
                    SelectedLocationAddress = string.Empty;
                }
            }
        }

        public ObservableCollection<ImageModel> AdditionalImages
        {
            get { return additionalImages; }
            set
            {
                if (Equals(AdditionalImages, value)) return;

                // Moves the change handler from the old collection to the new one, so edits to the
                // detached collection no longer reach Event.
                if (additionalImages != null) additionalImages.CollectionChanged -= AdditionalImages_CollectionChanged;
                additionalImages = value;
                if (additionalImages != null) additionalImages.CollectionChanged += AdditionalImages_CollectionChanged;

                if (Event != null)
                    Event.Images = additionalImages?.ToList();

                RaisePropertyChanged(() => ShowImageSlider);
                RaisePropertyChanged(() => AdditionalImages);
            }
        }

        public string PageTitle => !EditMode ? StringResources.CreateEventPageTitle : StringResources.CreateEventPageTitleEditMode;

        private bool editMode;
        private Address address;
        public bool EditMode
        {
            get { return editMode; }
            set
            {
                if (editMode == value) return;
                editMode = value;
                RaisePropertyChanged(() => PageTitle);
                RaisePropertyChanged(() => EditMode);
            }
        }

        /// <summary>
        /// True only when the collection exists and has at least one image.
        /// </summary>
        public bool ShowImageSlider => AdditionalImages?.Any() == true;

        /// <summary>
        /// The command is created on first use and then cached, unlike the commands further down,
        /// which are rebuilt on every get.
        /// </summary>
        public CommandEx SelectCoverImageCommand => selectCoverImageCommand ?? (selectCoverImageCommand = new CommandEx(() =>
        {
            // This is an async lambda stored as an Action, so callers do not wait for the picker.
            // new Uri needs an absolute path from the service.
            Action showCameraRoll = async () =>
            {
                var image = await cameraRollService.SelectImageAsync();
                if (image?.ImagePath != null)
                    CoverImageSource = new UriImageSource
                    {
                        Uri = new Uri(image.ImagePath)
                    };
            };

            // With a cover already chosen, an action sheet offers replace, delete or cancel.
            // Without one, the picker opens directly.
            if (CoverImageSource != null)
            {
                var asConfig = new ActionSheetConfig().Add(StringResources.CreateEventInfoPageReplacePhoto, showCameraRoll)
                    .Add(StringResources.CreateEventInfoPageDeletePhoto, () => { CoverImageSource = null; });
                asConfig.Cancel =  new  ActionSheetOption(StringResources.CancelString);

                userDialogs.ActionSheet(asConfig);
            }
            else
            {
                showCameraRoll();
            }

        }));

        public CommandEx RemoveImageCommand => new CommandEx(async (imageSource) =>
        {
            if (Event != null)
            {
                // The command parameter must be an ImageModel. The index is null only when the
                // collection is null.
                var index = AdditionalImages?.IndexOf((ImageModel) imageSource);
                if (index != null)
                {
                    if (await userDialogs.ConfirmAsync(StringResources.CreateEventInfoPageRemovePhotoFromEvent, null, StringResources.Yes, StringResources.DialogNo))
                        AdditionalImages.RemoveAt(index.Value);
                }
            }
        });

        public CommandEx CancelCommand => new CommandEx(async () =>
        {
            await GoBack();
        });

        public CommandEx NextCommand => new CommandEx(async () =>
        {
            // Null becomes empty so that IsNotValidTitle can flag a title that was never entered.
            // Going through the setter also shows the error in the view.
            if (EventTitle == null)
                EventTitle = string.Empty;

            // Same normalization for the location: null address text with no usable coordinate
            // becomes empty, so IsNotValidAddress trips.
            if (string.IsNullOrEmpty(SelectedLocationAddress) && (Coordinate == null || (Coordinate != null && Coordinate.IsZero())))
                SelectedLocationAddress = string.Empty;

            IsNotValidStartDate = StartDate == null;
            IsNotValidStartTime = StartTime == null;
            // This comparison uses the date parts only; the full date-and-time order is checked on
            // the model below.
            IsNotValidEndDate = (EndTime != null && EndDate == null) || (EndDate != null && StartDate != null && EndDate.Value < StartDate.Value);
            IsNotValidEndTime = EndDate != null && EndTime == null;

            // Event must already be set here, either from OnNavigatedTo or by editing. The full
            // start and end instants are compared, and an end before the start stops with its own
            // alert.
            if (Event.EndDate != null)
            {
                var endDate = Event.EndDate.Value.ToUniversalTime();
                var startDate = Event.StartDate.ToUniversalTime();
                if (endDate < startDate)
                {
                    userDialogs.Alert(StringResources.EndDateAndTimeBeforeStartDateAndTime);
                    return;
                }
            }

            if (IsNotValidTitle || IsNotValidStartDate || IsNotValidStartTime || IsNotValidEndDate || IsNotValidEndTime || IsNotValidAddress)
            {
                userDialogs.Alert(StringResources.EnterMissingAllFields);
                return;
            }

            // A null Address clears any address left on the model.
            if (Address != null)
                Event.Address = Address;
            else
                Event.Address = null;

            // Event.IsValid is the model's own check, run after the field-level checks have
            // passed.
            if (!Event.IsValid())
            {
                userDialogs.Alert(StringResources.EnterMissingAllFields);
                return;
            }

            coverImgUpdated = Event.CoverImage != null;
            await navigationService.NavigateTo<CreateEventDetailsPageModel>(new CreateEventArguments(Event, EditMode, coverImgUpdated));
        });

        public CommandEx SelectLocationCommand => selectLocationCommand ?? (selectLocationCommand =
            new CommandEx(() =>
            {
                // Opens the map picker modally, centred on the current coordinate.
                return NavigateToModal<SelectLocationPageModel>(new SelectLocationPageModelSettings { Title = StringResources.CreateEventLocationPageTitle, Instructions = StringResources.SetEventLocationMoveMap, ShowSatelliteMap = true, InitialLocation = Coordinate });
            }));

        public CommandEx SelectAdditionalImagesCommand => selectAdditionalImagesCommand ?? (selectAdditionalImagesCommand = new CommandEx(async () =>
        {
            if (Event == null)
                return;

            var result = await cameraRollService.SelectImageAsync();
            // Adding to the collection raises CollectionChanged, which updates Event.Images and
            // ShowImageSlider. The path is stored as returned, unlike the cover image, which is
            // wrapped in a Uri.
            if (result?.ImagePath != null)
                AdditionalImages.Add(new ImageModel { ImagePath = result.ImagePath });
        }));

        public CommandEx ShowSearchPageCommand => showSearchPageCommand ?? (showSearchPageCommand = new CommandEx(async () =>
        {
            // Hands the current search state to the search page; OnNavigatingBackTo reads the same
            // argument type when that page returns.
            var data = new SearchV2EventArgs
            {
                SearchText = SearchText,
                SearchResults = SearchResults,
                CurrentMapCenter = Coordinate
            };

            await navigationService.NavigateToModal<ChooseLocationPageModel>(data);
        }));

        public override async Task OnNavigatingTo(object parameter)
        {
            // Forward navigation goes through OnNavigatedTo. The null property name then refreshes
            // every binding, which matters because the Event setter and a new event write fields
            // without notifications.
            await OnNavigatedTo(new PageModelNavigationEventArgs(parameter, PageModelNavigationMode.Forward));
            RaisePropertyChanged(null);
        }

        public override async Task OnNavigatingBackTo(object parameter)
        {
            if (parameter == null)
                return;

            // Only search results are handled here; other parameters are ignored.
            if (parameter is SearchV2EventArgs pmArgs)
            {
                SearchText = pmArgs.SearchText;
                SearchResults = pmArgs.SearchResults;
                Coordinate = pmArgs.SelectedSearchItemCoordinate;

                // The search result's address is used only when it has both a city and formatted
                // text; otherwise it is reverse geocoded. A null geocode result keeps the previous
                // Address.
                if (pmArgs.SelectedSearchItemAddress == null || string.IsNullOrWhiteSpace(pmArgs.SelectedSearchItemAddress.City) || string.IsNullOrWhiteSpace(pmArgs.SelectedSearchItemAddress.AddressFormatted))
                {
                    var address = await UpdateAddressFromGeoCode(pmArgs.SelectedSearchItemCoordinate);
                    if (address != null)
                        Address = address;
                }
                else
                {
                    Address = pmArgs.SelectedSearchItemAddress;
                }

                // Shows the chosen address, or empty text, which together with a coordinate counts
                // as valid.
                SelectedLocationAddress = Address?.AddressFormatted ?? string.Empty;
            }
        }
        
        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            var parameter = navEventArgs?.Parameter;
            if (parameter is CreateEventArguments createArg && createArg.Event != null)
            {
                // EditMode is set before Event so that PageTitle is already correct when the event
                // loads.
                EditMode = createArg.IsEditing;
                Event = createArg.Event;
            }
            else if (parameter is ILatLon latlon)
            {
                Coordinate = latlon;
                
                if (!string.IsNullOrEmpty(SelectedLocationAddress))
                {
                    SelectedLocationAddress = String.Empty; 
                    Address = null; // We've chosen a coordinate on the map, clear the address if we have one
                }
            }
            else if (!navEventArgs.Back)
            {
                eventModel = new Event();
                eventModel.Visibility = EventVisibility.Private; //set event private default
            }

            return base.OnNavigatedTo(navEventArgs);
        }

        /// <summary>
        /// Geocodes the Coordinate property; OnNavigatingBackTo assigns that coordinate just before
        /// calling, so both hold the same value.
        /// </summary>
        private async Task<Address> UpdateAddressFromGeoCode(ILatLon coords) => await geocodingService.ReverseGeocode(Coordinate);

        private void AdditionalImages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each change copies the whole collection into the model instead of applying the
            // single change.
            if (Event != null)
                Event.Images = AdditionalImages.ToList();

            RaisePropertyChanged(() => ShowImageSlider);
        }
    }
}
