/*
 * Runs a page that adds a new vehicle or edits a stored one, either by VIN lookup or by picking
 * category, make, year and model from cascading lists. OnNavigatingTo picks the mode from the
 * navigation argument (a vehicle to clone, a GUID to load from garageService, a VIN to look up at
 * once, or none), and OnLoading then fills the bound fields from the working Vehicle held in the
 * vehicle field. Each picker selection clears the pickers below it and fetches the next list,
 * while the name, VIN, color and model setters write through to the working vehicle; the loading
 * flags behind IsLoading make those cascade handlers return early while fields are filled in bulk.
 * NextCommand runs the VIN lookup, reveals the detail fields or saves; saving rejects a VIN held
 * by another vehicle, upserts, and navigates by edit mode and by the page that opened this one.
 * OnAppearing and OnDisappearing attach and detach the connectivity and NFC tag handlers.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Dto.V1;
using DalleVik.Portable.Models.NADA;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.NADA;
using DalleVik.Portable.Storage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Bound to the add/edit vehicle page; all edits go to the private working vehicle, which
    /// reaches the garage only through UpsertVehicle in SaveVehicle.
    /// </summary>
    public class AddOrEditVehicleDetailsPageModel : PageModelBase
    {
        /// <summary>
        /// Used only for its AddVehicleEvent, which is subscribed while IsPageVisible is true.
        /// </summary>
        readonly IAddNewVehicleWizard addNewVehicleWizard;
        readonly IUserDialogs dialogService;
        readonly IVinService vinService;
        readonly INavigationService navigationService;
        readonly IFeatureService featureService;
        readonly INADAService nadaService;
        readonly IGarageService garageService;
        readonly IGeofenceService geofenceService;
        readonly IRideTypeService rideTypeService;
        readonly ISingletonRepository<User> userRepository;
        readonly INetworkConnectivityService networkConnectivityService;
        readonly INFCService nfcService;
        readonly IEventHub eventHub;

        /// <summary>
        /// Cancelled by BackCommand. Its token is passed to the make lookup in
        /// OnSelectedCategoryChanged and the source itself to GetVehicleAdditionalInfo, so those
        /// calls can stop once the user leaves the page.
        /// </summary>
        CancellationTokenSource pageCTS = new CancellationTokenSource();

        /// <summary>
        /// Created on first read of NextCommand and reused after that, so the page always binds the
        /// same instance.
        /// </summary>
        CommandEx? nextCommand;

        CommandEx? longPressDataCommand;

        bool isPageVisible;
        /// <summary>
        /// Working copy that every setter writes into; it stays null until OnNavigatingTo assigns
        /// it, and the On*Changed handlers log and skip when it is still null.
        /// </summary>
        Vehicle? vehicle;

        bool showDebugInfo;

        /// <summary>
        /// Taken from the "FromPageModelType" navigation parameter on a plain add; SaveChanges
        /// switches on it after popping the modal to decide where to go next.
        /// </summary>
        string? addVehicleFromPage;

        /// <summary>
        /// All services are injected; HasConnectivity is read once here and afterwards follows
        /// InternetAccessChanged while the page is showing.
        /// </summary>
        public AddOrEditVehicleDetailsPageModel(
            IAddNewVehicleWizard addNewVehicleWizard,
            IUserDialogs dialogService,
            IVinService vinService,
            INavigationService navigationService,
            IFeatureService featureService,
            INADAService nadaService,
            IGarageService garageService,
            IGeofenceService geofenceService,
            ISingletonRepository<User> userRepository,
            IRideTypeService rideTypeService,
            INetworkConnectivityService networkConnectivityService,
            INFCService nfcService,
            IEventHub eventHub)
        {
            this.addNewVehicleWizard = addNewVehicleWizard;
            this.dialogService = dialogService;
            this.vinService = vinService;
            this.navigationService = navigationService;
            this.featureService = featureService;
            this.nadaService = nadaService;
            this.garageService = garageService;
            this.geofenceService = geofenceService;
            this.userRepository = userRepository;
            this.rideTypeService = rideTypeService;
            this.networkConnectivityService = networkConnectivityService;
            this.nfcService = nfcService;
            this.eventHub = eventHub;
            HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
        }

        #region Properties

        /// <summary>
        /// Event that is fired if the user indicates they would like to attempt another VIN scan.
        /// </summary>
        public event EventHandler? RetryEnterVin;

        public bool IsPageVisible
        {
            get => isPageVisible;
            set
            {
                // The early return also keeps the wizard handler from being attached twice when
                // the value is set to true repeatedly, because each += adds another subscription.
                if (isPageVisible == value)
                {
                    return;
                }

                isPageVisible = value;

                RaisePropertyChanged(nameof(IsPageVisible));

                // While visible, any AddVehicleEvent from the wizard closes this modal through
                // AddVehicleEventHandler; detaching on hide stops a hidden page from reacting.
                if (isPageVisible)
                {
                    addNewVehicleWizard.AddVehicleEvent += AddVehicleEventHandler;
                }
                else
                {
                    addNewVehicleWizard.AddVehicleEvent -= AddVehicleEventHandler;
                }
            }
        }

        /// <summary>
        /// The Is*Enabled chain makes each picker depend on its parent: for example Years may hold
        /// items, but the year picker stays disabled until SelectedMake is non-null.
        /// </summary>
        public bool IsCategoryEnabled => Categories?.Any() == true;

        public bool IsMakeEnabled => Makes?.Any() == true && SelectedCategory != null;

        public bool IsYearEnabled => Years?.Any() == true && SelectedMake != null;

        public bool IsModelEnabled => Models?.Any() == true && SelectedYear != null;

        /// <summary>
        /// Model number needs only a chosen model, unlike the other pickers, which also need a
        /// non-empty list.
        /// </summary>
        public bool IsModelNumberEnabled => SelectedModel != null;

        /// <summary>
        /// The category picker is hidden when the motorcycle feature is on; ShowVinInstructions is
        /// switched off the same way.
        /// </summary>
        public bool IsCategoryVisible => !featureService.IsMotorcycleEnabled();

        /// <summary>
        /// The VIN box is locked while a lookup runs and whenever the fields came from a VIN
        /// lookup, so a looked-up VIN cannot drift from the data filled in for it.
        /// </summary>
        public bool IsVinEditable => !IsPopulatedViaVinService && !IsVinLoading;

        public bool IsCategoryEditable => !IsPopulatedViaVinService;

        public bool IsMakeEditable => !IsPopulatedViaVinService;

        public bool IsYearEditable => !IsPopulatedViaVinService;

        public bool IsModelEditable => !IsPopulatedViaVinService;

        public bool IsModelNumberEditable => !IsPopulatedViaVinService;

        public string Title
        {
            get
            {
                // The IND SKU has its own title; every other SKU uses the shared title after
                // SkuCasing is applied.
                if (AppConfig.AppSku == AppSku.IND)
                {
                    return StringResources.AddVehicleEnterVinPageTitleInd;
                }

                return StringResources.AddVehicleEnterVinPageTitle.SkuCasing();
            }
        }

        /// <summary>
        /// Reads "Next" before the detail fields are shown and "Done" after, matching NextCommand,
        /// which saves only once ShowDetailFields is true.
        /// </summary>
        public String DoneToolbarItemText => !ShowDetailFields ? StringResources.ToolbarItemNext : StringResources.DoneString;

        /// <summary>
        /// The name is shown as required only when details are visible and no model name exists,
        /// since SaveChanges falls back to SelectedModel.ModelName when Name is blank.
        /// </summary>
        public string NameLabelText => string.IsNullOrWhiteSpace(SelectedModel?.ModelName) && ShowDetailFields
            ? StringResources.AddVehicleEnterVinPageName
            : StringResources.AddVehicleEnterVinPageNameOptional;

        public string ChooseCategoryText => !ShowDetailFields
            ? StringResources.AddVehicleOptionallyChooseCategory
            : StringResources.AddVehicleChooseCategory;

        private bool isVinLoading;
        public bool IsVinLoading
        {
            get => isVinLoading;
            set
            {
                if (isVinLoading == value)
                {
                    return;
                }

                isVinLoading = value;

                // IsVinEditable and IsLoading are derived from this flag, so their change notices
                // are raised along with its own.
                RaisePropertyChanged(nameof(IsVinEditable));
                RaisePropertyChanged(nameof(IsLoading));
                RaisePropertyChanged(nameof(IsVinLoading));
            }
        }

        private bool isCategoryLoading;
        public bool IsCategoryLoading
        {
            get => isCategoryLoading;
            set
            {
                if (isCategoryLoading == value)
                {
                    return;
                }

                isCategoryLoading = value;

                RaisePropertyChanged(nameof(IsLoading));
                RaisePropertyChanged(nameof(IsCategoryLoading));
            }
        }

        private bool isMakeLoading;
        public bool IsMakeLoading
        {
            get => isMakeLoading;
            set
            {
                if (isMakeLoading == value)
                {
                    return;
                }

                isMakeLoading = value;

                RaisePropertyChanged(nameof(IsLoading));
                RaisePropertyChanged(nameof(IsMakeLoading));
            }
        }

        private bool isYearLoading;
        public bool IsYearLoading
        {
            get => isYearLoading;
            set
            {
                if (isYearLoading == value)
                {
                    return;
                }

                isYearLoading = value;

                RaisePropertyChanged(nameof(IsLoading));
                RaisePropertyChanged(nameof(IsYearLoading));
            }
        }

        private bool isModelLoading;
        public bool IsModelLoading
        {
            get => isModelLoading;
            set
            {
                if (isModelLoading == value)
                {
                    return;
                }

                isModelLoading = value;

                RaisePropertyChanged(nameof(IsLoading));
                RaisePropertyChanged(nameof(IsModelLoading));
            }
        }

        private bool showDetailFields;
        public bool ShowDetailFields
        {
            get => showDetailFields;
            set
            {
                if (showDetailFields == value)
                {
                    return;
                }

                showDetailFields = value;

                // Every label and visibility value derived from ShowDetailFields is refreshed
                // here, because the page switches from the VIN step to the detail form through
                // this one flag.
                RaisePropertyChanged(nameof(ShowVinInstructions));
                RaisePropertyChanged(nameof(DoneToolbarItemText));
                RaisePropertyChanged(nameof(NameLabelText));
                RaisePropertyChanged(nameof(ChooseCategoryText));
                RaisePropertyChanged(nameof(ShowDetailFields));
            }
        }

        public bool ShowVinInstructions => !featureService.IsMotorcycleEnabled() && !ShowDetailFields;

        public bool ShowNfcInstructions => DeviceInfo.Platform == DevicePlatform.Android;

        /// <summary>
        /// Starts true, and only the two edit branches of OnNavigatingTo and a successful
        /// DoVinLookup assign it, so a brand-new vehicle also takes the read-only fill path when
        /// PopulateFieldsFromVehicle runs.
        /// </summary>
        private bool isPopulatedViaVinService = true;
        public bool IsPopulatedViaVinService
        {
            get => isPopulatedViaVinService;
            set
            {
                if (isPopulatedViaVinService == value)
                {
                    return;
                }

                isPopulatedViaVinService = value;

                RaisePropertyChanged(nameof(IsVinEditable));
                RaisePropertyChanged(nameof(IsCategoryEditable));
                RaisePropertyChanged(nameof(IsMakeEditable));
                RaisePropertyChanged(nameof(IsYearEditable));
                RaisePropertyChanged(nameof(IsModelEditable));
                RaisePropertyChanged(nameof(IsModelNumberEditable));
                RaisePropertyChanged(nameof(IsPopulatedViaVinService));
            }
        }

        private bool isEditing;
        public bool IsEditing
        {
            get => isEditing;
            set
            {
                if (isEditing == value)
                {
                    return;
                }

                isEditing = value;

                RaisePropertyChanged(nameof(IsEditing));
            }
        }

        private bool isLoadingAll;
        public bool IsLoadingAll
        {
            get => isLoadingAll;
            set
            {
                if (isLoadingAll == value)
                {
                    return;
                }

                isLoadingAll = value;

                RaisePropertyChanged(nameof(IsLoading));
                RaisePropertyChanged(nameof(IsLoadingAll));
            }
        }

        /// <summary>
        /// Aggregate guard checked by the category, make and year change handlers; while any one
        /// flag is true, those handlers return without clearing or fetching anything.
        /// </summary>
        public bool IsLoading => IsVinLoading || IsCategoryLoading || IsMakeLoading
            || IsYearLoading || IsModelLoading || IsLoadingAll;

        private bool hasNetworkConnectivity = true;
        public bool HasConnectivity
        {
            get => hasNetworkConnectivity;
            private set
            {
                if (hasNetworkConnectivity == value)
                {
                    return;
                }

                hasNetworkConnectivity = value;

                RaisePropertyChanged(nameof(HasConnectivity));
            }
        }

        private string name = string.Empty;
        public string Name
        {
            get => name;
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;

                // OnNameChanged runs before the notice, so the working vehicle already holds the
                // new name when bound views refresh.
                OnNameChanged();

                RaisePropertyChanged(nameof(Name));
            }
        }

        private string? vin;
        public string? Vin
        {
            get => vin;
            set
            {
                if (string.Equals(vin, value, StringComparison.Ordinal))
                {
                    return;
                }

                vin = value;

                OnVinChanged();

                RaisePropertyChanged(nameof(Vin));
            }
        }

        private IList<Category>? categories;
        public IList<Category>? Categories
        {
            get => categories;
            set
            {
                // For the List instances assigned in this class, Equals compares references, so
                // assigning a new list with the same items still raises the notices.
                if (Equals(Categories, value))
                {
                    return;
                }

                categories = value;

                RaisePropertyChanged(nameof(IsCategoryEnabled));
                RaisePropertyChanged(nameof(Categories));
            }
        }

        private Category? selectedCategory;
        public Category? SelectedCategory
        {
            get => selectedCategory;
            set
            {
                if (Equals(selectedCategory, value))
                {
                    return;
                }

                selectedCategory = value;

                // Dependent enable and color values are raised before OnSelectedCategoryChanged.
                // That handler is async void and runs synchronously up to its first await, so
                // child lists are already cleared when the SelectedCategory notice fires, but
                // makes may still be loading.
                RaisePropertyChanged(nameof(IsMakeEnabled));
                RaisePropertyChanged(nameof(MakeButtonColor));

                OnSelectedCategoryChanged();

                RaisePropertyChanged(nameof(SelectedCategory));
            }
        }

        private IList<Make>? makes;
        public IList<Make>? Makes
        {
            get => makes;
            set
            {
                if (Equals(Makes, value))
                {
                    return;
                }

                makes = value;

                RaisePropertyChanged(nameof(IsMakeEnabled));
                RaisePropertyChanged(nameof(MakeButtonColor));
                RaisePropertyChanged(nameof(Makes));
            }
        }

        private Make? selectedMake;
        public Make? SelectedMake
        {
            get => selectedMake;
            set
            {
                if (Equals(selectedMake, value))
                {
                    return;
                }

                selectedMake = value;

                // Same order as SelectedCategory: enable and color state first, then the async
                // year fetch, then this property's own notice.
                RaisePropertyChanged(nameof(IsYearEnabled));
                RaisePropertyChanged(nameof(ModelYearButtonColor));

                OnSelectedMakeChanged();

                RaisePropertyChanged(nameof(SelectedMake));
            }
        }

        private IList<string>? years;
        public IList<string>? Years
        {
            get => years;
            set
            {
                if (Equals(Years, value))
                {
                    return;
                }

                years = value;

                RaisePropertyChanged(nameof(IsYearEnabled));
                RaisePropertyChanged(nameof(ModelYearButtonColor));
                RaisePropertyChanged(nameof(Years));
            }
        }


        /// <summary>
        /// The year is kept as a string because the year lists and the trim lookup use strings;
        /// OnSelectedYearChanged parses it into the vehicle's integer ModelYear.
        /// </summary>
        private string? selectedYear;
        public string? SelectedYear
        {
            get => selectedYear;
            set
            {
                if (string.Equals(selectedYear, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedYear = value;

                RaisePropertyChanged(nameof(IsModelEnabled));
                RaisePropertyChanged(nameof(ModelButtonColor));

                OnSelectedYearChanged();

                RaisePropertyChanged(nameof(SelectedYear));
            }
        }


        private List<ModelTrim>? models;
        public List<ModelTrim>? Models
        {
            get => models;
            set
            {
                if (Equals(Models, value))
                {
                    return;
                }

                models = value;

                RaisePropertyChanged(nameof(IsModelEnabled));
                RaisePropertyChanged(nameof(ModelButtonColor));
                RaisePropertyChanged(nameof(Models));
            }
        }

        private ModelTrim? selectedModel;
        public ModelTrim? SelectedModel
        {
            get => selectedModel;
            set
            {
                if (Equals(selectedModel, value))
                {
                    return;
                }

                // Unlike the other selections, a model change starts no fetch;
                // OnSelectedModelChanged only copies the name and ID into the vehicle.
                selectedModel = value;

                RaisePropertyChanged(nameof(IsModelNumberEnabled));
                RaisePropertyChanged(nameof(NameLabelText));

                OnSelectedModelChanged();

                RaisePropertyChanged(nameof(SelectedModel));
            }
        }

        private string color = string.Empty;
        public string Color
        {
            get => color;
            set
            {
                if (string.Equals(color, value, StringComparison.Ordinal))
                {
                    return;
                }

                color = value;

                OnColorChanged();

                RaisePropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// Enabled pickers get a transparent background and disabled ones a fixed hex color; the
        /// Makes and SelectedCategory setters raise this value because IsMakeEnabled depends on
        /// both.
        /// </summary>
        public Color MakeButtonColor => IsMakeEnabled ? Xamarin.Forms.Color.Transparent : Xamarin.Forms.Color.FromHex("#ebebeb");

        public Color ModelYearButtonColor => IsYearEnabled ? Xamarin.Forms.Color.Transparent : Xamarin.Forms.Color.FromHex("#ebebeb");

        public Color ModelButtonColor => IsModelEnabled ? Xamarin.Forms.Color.Transparent : Xamarin.Forms.Color.FromHex("#ebebeb");

        #endregion

        #region Commands

        public CommandEx LongPressDataCommand
        {
            get
            {
                // Copies the parameter's text to the clipboard and shows a toast ending with the
                // copied-data message; an empty string does nothing.
                return longPressDataCommand ?? (longPressDataCommand = new CommandEx(
                    async (param) =>
                    {
                        var data = param.ToString();

                        if (!string.IsNullOrEmpty(data))
                        {
                            await Clipboard.SetTextAsync(data);

                            dialogService.Toast($"{data} {StringResources.AddOrEditVehiclePageDataCopied}");
                        }
                    }));
            }
        }

        public CommandEx BackCommand
        {
            get
            {
                // A new command is built on every read. Cancelling pageCTS first lets any
                // in-flight make lookup or additional-info call end with cancellation before
                // navigation goes back.
                return new CommandEx(async () =>
                {
                    if (!pageCTS.IsCancellationRequested)
                    {
                        pageCTS.Cancel();
                    }

                    await navigationService.GoBack();
                });
            }
        }

        public CommandEx NextCommand
        {
            get
            {
                // The three outcomes are an alert when both VIN and Name are empty, a VIN lookup
                // when the VIN has non-space text, and otherwise the detail form. For example, Vin
                // "" with Name "Trail" reveals the details without a lookup.
                return nextCommand ?? (nextCommand = new CommandEx(async () =>
                {
                    try
                    {
                        // Once details are shown, Next acts as Done and saves the form.
                        if (ShowDetailFields)
                        {
                            await SaveChanges();
                        }
                        else
                        {
                            // This test uses IsNullOrEmpty while the next one uses
                            // IsNullOrWhiteSpace: a VIN of only spaces with an empty Name passes
                            // this test, fails the next, and goes to the detail form.
                            if (string.IsNullOrEmpty(Vin) && string.IsNullOrEmpty(Name))
                            {
                                await dialogService.AlertAsync(StringResources.AddVehicleNameVinText,
                                    StringResources.AddVehicleNameVinHeader);
                            }
                            else if (!string.IsNullOrWhiteSpace(Vin))
                            {
                                await DoVinLookup();
                            }
                            else
                            {
                                ShowDetailFields = true;
                                RaisePropertyChanged(nameof(NameLabelText));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
        }

        public CommandEx DeleteVehicleCommand
        {
            get
            {
                // Asks for confirmation first; cancelling leaves everything untouched.
                return new CommandEx(async () =>
                {
                    var result = await dialogService.ConfirmAsync(StringResources.AddOrEditVehiclePageDeleteVehicleMessage, StringResources.GlobalAlertConfirm);

                    if (!result)
                    {
                        return;
                    }

                    // The spinner is hidden on both paths; on failure the page stays open with an
                    // error alert, and the remaining steps run only after a successful delete.
                    dialogService.ShowLoading();
                    try
                    {
                        await DeleteVehicle();
                    }
                    catch
                    {
                        dialogService.HideLoading();
                        await dialogService.AlertAsync(StringResources.AddOrEditVehiclePageDeleteVehicleErrorMessage, StringResources.AddOrEditVehiclePageDeleteVehicleError);
                        return;
                    }
                    dialogService.HideLoading();

                    App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.EditVehicleDelete);

                    // The IsSelectedGarageMemberDeleted flag goes back to the previous page with
                    // navigation so it can tell the selected vehicle is gone.
                    var success = new NavigationParameters
                    {
                        { "IsSelectedGarageMemberDeleted", true },
                    };

                    await navigationService.GoBack(success);
                });
            }
        }

        #endregion

        #region PropertyChanged impl

        /// <summary>
        /// Writes through to the working vehicle. It logs and skips when Name is set before
        /// OnNavigatingTo has assigned the vehicle.
        /// </summary>
        public void OnNameChanged()
        {
            if (vehicle == null)
            {
                Splat.LogHost.Log(this).Error("AddOrEditVehicleDetailsPageModel.OnNameChanged: vehicle is null");
                return;
            }
            vehicle.Name = Name;
        }

        public void OnVinChanged()
        {
            if (vehicle == null)
            {
                Splat.LogHost.Log(this).Error("AddOrEditVehicleDetailsPageModel.OnVinChanged: vehicle is null");
                return;
            }
            vehicle.Vin = Vin;
        }

        public void OnColorChanged()
        {
            if (vehicle == null)
            {
                Splat.LogHost.Log(this).Error("AddOrEditVehicleDetailsPageModel.OnColorChanged: vehicle is null");
                return;
            }
            vehicle.Color = Color;
        }

        /// <summary>
        /// Called from the SelectedCategory setter as async void, so callers do not wait for the
        /// make fetch and any awaited failure is handled inside.
        /// </summary>
        public async void OnSelectedCategoryChanged()
        {
            // If IsLoading is true, then we are still loading data from our last VIN lookup, so we want to
            // ignore this call
            if (IsLoading)
            {
                return;
            }

            // Setting this flag before clearing the children makes IsLoading true, so SelectedMake
            // = null and SelectedYear = null below hit the early return in their own handlers
            // instead of starting more fetches.
            IsMakeLoading = true;
            // Clear all child fields for Make, Year, and Model
            try
            {
                Makes = null;
                SelectedMake = null;
                Years = null;
                SelectedYear = null;
                Models = null;
                SelectedModel = null;

                // If they selected a category, fetch the makes for that category. If they didn't select a category, they can
                // still type in the make name manually, so no need to populate the makes list
                if (SelectedCategory != null)
                {
                    // Category name and the vehicle type derived from it go to the working vehicle
                    // only when a category is chosen; clearing the category leaves them as they
                    // were.
                    vehicle.Category = SelectedCategory.CategoryDisplayName;
                    vehicle.VehicleType = SelectedCategory.GetVehicleType();
                    // This is the only picker fetch that takes the page token, so leaving the page
                    // ends it with OperationCanceledException, which is ignored.
                    Makes = await nadaService.GetMakes(SelectedCategory.CategoryID, pageCTS.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                await dialogService.AlertAsync(StringResources.AddOrEditVehiclePageLoadingVehicleDataErrorMessage, StringResources.AddOrEditVehiclePageLoadingError);
            }
            // The flag is cleared before auto-selection, so assigning SelectedMake below runs
            // OnSelectedMakeChanged in full and fetches years. For example, a category with one
            // make goes straight on to its year list.
            IsMakeLoading = false;

            // Default selected value if there's only one option (user cannot change it)
            if (Makes != null && Makes.Count == 1)
            {
                SelectedMake = Makes.First();
            }
        }

        /// <summary>
        /// Same pattern as the category handler, one level down: clear year and model, then fetch
        /// years for the chosen category and make.
        /// </summary>
        public async void OnSelectedMakeChanged()
        {
            // If IsLoading is true, then we are still loading data from our last VIN lookup, so we want to
            // ignore this call
            if (IsLoading)
            {
                return;
            }

            // Keeps IsLoading true while SelectedYear and SelectedModel are cleared, so
            // OnSelectedYearChanged returns early for those resets.
            IsYearLoading = true;

            try
            {
                Years = null;
                SelectedYear = null;
                Models = null;
                SelectedModel = null;

                // If they selected a make, fetch it's model years. If they didn't select a make, they can
                // still type in the model name manually, so no need to populate the years list
                if (SelectedCategory != null && SelectedMake != null)
                {
                    vehicle.Make = SelectedMake.MakeDisplayName;
                    var years = await nadaService.GetYears(SelectedCategory.CategoryID, SelectedMake.MakeID);
                    Years = years;
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception)
            {
                await dialogService.AlertAsync(StringResources.AddOrEditVehiclePageLoadingVehicleDataErrorMessage, StringResources.AddOrEditVehiclePageLoadingError);
            }

            IsYearLoading = false;
        }

        public async void OnSelectedYearChanged()
        {
            // If IsLoading is true, then we are still loading data from our last VIN lookup, so we want to
            // ignore this call
            if (IsLoading)
            {
                return;
            }

            // Blocks the cascade while models are cleared and the trim list loads.
            IsModelLoading = true;

            try
            {
                Models = null;
                SelectedModel = null;

                // If they selected a year, fetch the models for that year. If they didn't select a year, they can
                // still type in the model name manually, so no need to populate the years list
                if (SelectedCategory != null && SelectedMake != null && !string.IsNullOrEmpty(SelectedYear))
                {
                    // A non-numeric year leaves vehicle.ModelYear unchanged, but the trim fetch
                    // still runs with the raw string; "2021" sets ModelYear to 2021.
                    if (int.TryParse(SelectedYear, out var modelYear))
                    {
                        vehicle.ModelYear = modelYear;
                    }

                    var models = await nadaService.GetTrims(SelectedCategory.CategoryID, SelectedMake.MakeID, SelectedYear);
                    Models = models;
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception)
            {
                await dialogService.AlertAsync(StringResources.AddOrEditVehiclePageLoadingVehicleDataErrorMessage, StringResources.AddOrEditVehiclePageLoadingError);
            }

            IsModelLoading = false;
        }

        /// <summary>
        /// Not guarded by IsLoading, so it also writes during bulk fills. A null selection leaves
        /// the vehicle's existing model name and ID in place.
        /// </summary>
        public void OnSelectedModelChanged()
        {
            if (SelectedModel != null)
            {
                vehicle.Model = SelectedModel?.ModelName;
                vehicle.ModelId = SelectedModel?.ModelID;
            }
        }
        #endregion

        public bool IsMotorcycle => featureService.IsMotorcycleEnabled();

        /// <summary>
        /// Fills the form from whatever vehicle OnNavigatingTo prepared; a cancelled lookup during
        /// the fill is ignored.
        /// </summary>
        public override async Task OnLoading(object? parameter = null)
        {
            try
            {
                await PopulateFieldsFromVehicle(vehicle);
            }
            catch (OperationCanceledException)
            {
            }
        }

        public override async Task OnNavigatingTo(object? parameter)
        {
            var arguments = parameter as AddVehiclePageModelArguments;
            // Edit with a vehicle object passed in: the form opens at the detail step and works on
            // the result of Clone().
            if (arguments?.Vehicle != null)
            {
                IsEditing = true;
                ShowDetailFields = true;
                vehicle = arguments.Vehicle.Clone();
                // Catalog fields become read-only only when the vehicle's flag tested here is true
                // and its VIN is non-null and passes IsValidVin; otherwise they stay editable.
                IsPopulatedViaVinService = vehicle.IsPolarisVehicle == true && vehicle.Vin != null && vehicle.Vin.IsValidVin();
            }
            else if (arguments?.VehicleGuid.HasValue == true)
            {
                // Edit by GUID: the vehicle is loaded from garageService under a spinner.
                dialogService.ShowLoading();
                IsEditing = true;
                ShowDetailFields = true;
                Vehicle? vehicleByGuid = null;
                try
                {
                    // A thrown lookup or a null result, which throws on the flag access, both
                    // leave vehicleByGuid null and lead to the error alert below.
                    vehicleByGuid = garageService.GetVehicleByGuid(arguments.VehicleGuid.Value);
                    IsPopulatedViaVinService = vehicleByGuid.IsPolarisVehicle == true && vehicleByGuid.Vin != null &&
                                               vehicleByGuid.Vin.IsValidVin();
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    // The spinner is hidden in finally, so it is gone before either the alert or
                    // the form appears.
                    dialogService.HideLoading();
                }

                if (vehicleByGuid != null)
                {
                    vehicle = vehicleByGuid.Clone();
                }
                else
                {
                    await dialogService.AlertAsync(StringResources.AddOrEditVehiclePageLoadingErrorMessage,
                        StringResources.AddOrEditVehiclePageLoadingError);
                    // Returning here also skips the final Vin assignment, which reads the vehicle
                    // field.
                    await GoBack(false);
                    return;
                }
            }
            else if (!string.IsNullOrWhiteSpace(arguments?.Vin))
            {
                // VIN passed in: a fresh vehicle gets the SKU default type and the VIN, then the
                // lookup starts at once.
                vehicle = new Vehicle();
                SetDefaultVehicleType();
                Vin = vehicle.Vin = arguments.Vin;
                await DoVinLookup();
            }
            else
            {
                // Plain add: the page that opened this one is remembered for SaveChanges'
                // navigation after saving.
                if (parameter is INavigationParameters navigationParameters && navigationParameters.TryGetValue("FromPageModelType", out string value))
                {
                    addVehicleFromPage = value;
                }
                vehicle = new Vehicle();
                SetDefaultVehicleType();
            }

            // Brings the bound VIN field in line with the vehicle on every path that reaches here,
            // using an empty string when the vehicle has none.
            Vin = vehicle.Vin ?? string.Empty;
        }


        public override Task OnAppearing()
        {
            // Connectivity updates are followed only while the page is showing; OnDisappearing
            // removes this handler.
            networkConnectivityService.InternetAccessChanged += NetworkConnectivityService_InternetAccessChanged;

            try
            {
                // Tag reading starts only on Android with NFC present and turned on. A failure is
                // logged and not rethrown, so the page still appears.
                if (Device.RuntimePlatform == Device.Android && nfcService.IsNFCAvailable && nfcService.IsNFCEnabled)
                {
                    nfcService.StartListeningForVehicleTag();
                    nfcService.OnVehicleTagRead += NfcService_OnVehicleTagRead;
                }
            }
            catch (Exception ex)
            {
                Splat.LogHost.Log(this).Error(ex, "StartListeningForVehicleTag Failed to start");
            }
            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            networkConnectivityService.InternetAccessChanged -= NetworkConnectivityService_InternetAccessChanged;

            try
            {
                // Mirrors OnAppearing: the handler is detached before listening stops, and errors
                // are logged only.
                if (nfcService.IsNFCAvailable && nfcService.IsNFCEnabled)
                {
                    nfcService.OnVehicleTagRead -= NfcService_OnVehicleTagRead;
                    nfcService.StopListening();
                }
            }
            catch (Exception ex)
            {
                Splat.LogHost.Log(this).Error(ex, "StopListening Failed to stop");
            }
            return base.OnDisappearing();
        }

        void NetworkConnectivityService_InternetAccessChanged(object? sender, InternetAccess e)
        {
            HasConnectivity = e.CanMakeNetworkCall();
        }

        /// <summary>
        /// A scanned tag's VIN replaces both the bound VIN and the vehicle's VIN, then a full
        /// lookup runs as if the user had typed it.
        /// </summary>
        async void NfcService_OnVehicleTagRead(object? sender, VehicleTagInfo? e)
        {
            Vin = vehicle!.Vin = e!.Vin;
            await DoVinLookup();
        }

        /// <summary>
        /// Only the ORV SKU gets a default: ride type UTV gives VehicleType.ORV, any other ride
        /// type gives Snow. Other SKUs leave the vehicle's own default.
        /// </summary>
        void SetDefaultVehicleType()
        {
            if (vehicle != null && AppConfig.AppSku == AppSku.ORV)
            {
                if (rideTypeService.CurrentRideType == RideType.UTV)
                {
                    vehicle.VehicleType = VehicleType.ORV;
                }
                else
                {
                    vehicle.VehicleType = VehicleType.Snow;
                }
            }
        }

        /// <summary>
        /// The parameter shadows the field; callers pass the field, so the Name, Vin and Color
        /// setters write the same values back into the same vehicle.
        /// </summary>
        async Task PopulateFieldsFromVehicle(Vehicle? vehicle)
        {
            Name = vehicle?.Name ?? string.Empty;
            Vin = vehicle?.Vin ?? string.Empty;
            Color = vehicle?.Color ?? string.Empty;

            // If this is an add, simply populate the UI fields from the Vehicle object. If this is
            // an edit and this vehicle was retrieved from VIN lookup, just show the read-only
            // NADA-derived fields from the Vehicle object. If this vehicle was *not* from VIN
            // lookup, populate all the fields, and allow the user to change the NADA-derived ones.
            if (IsPopulatedViaVinService)
            {
                PopulateReadOnlyFieldsFromVehicle(vehicle);
            }
            else
            {
                await PopulateEditableFieldsFromVehicle(vehicle);
            }
        }

        /// <summary>
        /// Builds one-item lists from the vehicle's stored values. With forceChangeFields false,
        /// only empty lists are filled, so lists already loaded before a failure keep their items.
        /// </summary>
        void PopulateReadOnlyFieldsFromVehicle(Vehicle? vehicle, bool forceChangeFields = true)
        {
            // Raising IsLoadingAll first makes the category, make and year handlers return early,
            // so assigning the single-item selections below does not clear children or start
            // fetches.
            IsLoadingAll = true;

            // Show the fields which are specific to the NADA API
            if (forceChangeFields || Categories == null || !Categories.Any())
            {
                var category = new Category { CategoryDisplayName = vehicle.Category };
                Categories = new List<Category> { category };
                SelectedCategory = category;
            }

            if (forceChangeFields || Makes == null || !Makes.Any())
            {
                var make = new Make { MakeDisplayName = vehicle.Make };
                Makes = new List<Make> { make };
                SelectedMake = make;
            }

            if (forceChangeFields || Years == null || !Years.Any())
            {
                var year = vehicle.ModelYear;
                // ModelYear is nullable, and a null year becomes an empty string through ToString,
                // giving a one-item list with an empty entry.
                Years = new List<string> { year.ToString() };
                SelectedYear = year.ToString();
            }

            if (forceChangeFields || Models == null || !Models.Any())
            {
                var model = new ModelTrim { ModelID = vehicle.ModelId, ModelName = vehicle.Model };
                Models = new List<ModelTrim> { model };
                SelectedModel = model;
            }

            IsLoadingAll = false;
        }

        /// <summary>
        /// Loads each level in order and stops at the first level with no match. Each Selected*
        /// assignment happens while that level's loading flag is true, so this method drives the
        /// fetches rather than the change handlers.
        /// </summary>
        async Task PopulateEditableFieldsFromVehicle(Vehicle? vehicle)
        {
            // Hide the fields which are specific to the NADA API (manual entry only)
            try
            {
                IsCategoryLoading = true;
                var categories = await nadaService.GetCategories();
                Categories = categories;
                // With no stored category, a default is chosen only when editing. The SKU decides
                // it, and ORV gets none, which ends the method at the next check.
                if (string.IsNullOrEmpty(vehicle.Category) && IsEditing)
                {
                    SelectedCategory = GetDefaultCategory(Categories);
                }
                else if (!string.IsNullOrEmpty(vehicle.Category))
                {
                    // The match is case-insensitive and by substring: a stored "atv" selects the
                    // first category whose display name contains "ATV" in any case.
                    SelectedCategory =
                        Categories?.FirstOrDefault(x =>
                            x.CategoryDisplayName.ToLower().Contains(vehicle.Category.ToLower()));
                }

                IsCategoryLoading = false;

                // If there is no category from the VIN lookup, we're done
                if (SelectedCategory == null)
                {
                    return;
                }

                // Load the makes for this category
                IsMakeLoading = true;
                var makes = await nadaService.GetMakes(SelectedCategory.CategoryID);
                Makes = makes;
                // With no stored make, the make list stays loaded for the user to choose from, and
                // the year and model levels stay empty.
                if (string.IsNullOrEmpty(vehicle.Make))
                {
                    IsMakeLoading = false;
                    return;
                }

                // Makes match the same way as categories: lowercase substring, first hit in list
                // order.
                SelectedMake = Makes?.FirstOrDefault(x => x.MakeDisplayName.ToLower().Contains(vehicle.Make.ToLower()));
                IsMakeLoading = false;

                if (SelectedCategory == null || SelectedMake == null)
                {
                    return;
                }

                IsYearLoading = true;
                var years = await nadaService.GetYears(SelectedCategory.CategoryID, SelectedMake.MakeID);
                Years = years;
                // An empty year skips the trim fetch below, leaving Models null and the model
                // picker disabled.
                SelectedYear = vehicle.ModelYear.HasValue ? vehicle.ModelYear.ToString() : string.Empty;
                IsYearLoading = false;

                if (SelectedCategory != null && SelectedMake != null && !string.IsNullOrEmpty(SelectedYear))
                {
                    // IsModelLoading is raised only when trims are fetched, but it is cleared
                    // after the matching step on every path that reaches it.
                    IsModelLoading = true;
                    // Load models using the model year
                    var models = await nadaService.GetTrims(SelectedCategory.CategoryID, SelectedMake.MakeID,
                        SelectedYear);
                    Models = models;
                }

                // Unlike category and make, a model must match both name and ID exactly, ignoring
                // case; a vehicle missing either stays unselected.
                if (!string.IsNullOrEmpty(vehicle.Model) && !string.IsNullOrEmpty(vehicle.ModelId) && Models != null)
                {
                    SelectedModel = Models?.FirstOrDefault(x =>
                        x.ModelName.Equals(vehicle.Model, StringComparison.OrdinalIgnoreCase) &&
                        x.ModelID.Equals(vehicle.ModelId, StringComparison.OrdinalIgnoreCase));
                }

                IsModelLoading = false;
            }
            catch
            {
                // Every flag is reset so IsLoading drops to false and the cascade handlers work
                // again once the fallback is done.
                IsCategoryLoading = false;
                IsMakeLoading = false;
                IsYearLoading = false;
                IsModelLoading = false;

                // Unable to get the NADA data for this vehicle. Just populate the read-only fields.
                PopulateReadOnlyFieldsFromVehicle(vehicle, false);
            }
        }

        async Task SelectOffBrandVehicle(Vehicle vehicle)
        {
            var bundleUrlScheme = AppConfig.GetBundleUrlScheme(vehicle.GetLogicalAppSku());
            var vehicleAppUrl = bundleUrlScheme + "://";

            var offBrandPlatform = vehicle.GetLogicalAppSku().GetAppName();

            var alerttitle = string.Format(StringResources.ExternalRideCommandAppAlertTitle, offBrandPlatform);
            var alertmessage = string.Format(StringResources.ExternalRideCommandAppAlertMessage, offBrandPlatform);
            var cancel = StringResources.Open;

            // StringResources.Open is passed as the third argument, so it labels the confirming
            // button; the dialog sits outside the try, and only launch errors are logged.
            var doIt = await dialogService.ConfirmAsync(alertmessage, alerttitle, cancel);
            try
            {
                if (doIt)
                {
                    if (!await Launcher.TryOpenAsync(vehicleAppUrl))
                    {
                        await Launcher.TryOpenAsync(AppConfig.GetPlatformBrandStoreUrl(vehicle.GetLogicalAppSku()));
                    }
                }
            }
            catch (Exception ex)
            {
                Splat.LogHost.Log(this).Warn(ex, $"Could not launch app with SKU {vehicle.VehicleIsAssociatedWithAppSku}.");
            }
        }

        /// <summary>
        /// Validates, enriches, saves and then navigates; each failure shows its own alert and
        /// returns with the spinner hidden.
        /// </summary>
        async Task SaveChanges()
        {
            if (string.IsNullOrWhiteSpace(Vin) && string.IsNullOrWhiteSpace(Name))
            {
                await dialogService.AlertAsync(StringResources.AddVehicleNameVinText, StringResources.AddVehicleNameVinHeader);
                return;
            }

            // A blank name falls back to the selected model: Name "" with model "Model A" sets
            // both Name and vehicle.Name to "Model A" before the required-name check.
            if (string.IsNullOrWhiteSpace(Name))
            {
                if (!string.IsNullOrWhiteSpace(SelectedModel?.ModelName))
                {
                    vehicle.Name = Name = SelectedModel.ModelName;
                }
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                await dialogService.AlertAsync(StringResources.AddVehicleEnterVinPageModelMissingName, StringResources.AddVehicleNameVinHeader);
                return;
            }

            dialogService.ShowLoading();
            // This value encodes the failure kind. 0 means the save succeeded. 1
            // means an InvalidOperationException, whose message is shown under the duplicate-VIN
            // header; SaveVehicle throws this for a duplicate VIN. 2 means any other failure.
            var saveFailureKind = 0; 
            Exception? exception = null;
            try
            {
                // Runs before the save; the page cancellation source is passed so leaving the page
                // can end this call, which lands in the general failure case.
                var vehicleAdditionalInfo = await vinService.GetVehicleAdditionalInfo(vehicle.GuidKey, pageCTS);
                // The offer to open another app appears only when the SKUs differ and the
                // additional info flags the vehicle; the save continues whatever the user answers.
                if (vehicle.GetLogicalAppSku() != AppConfig.AppSku)
                {
                    if (vehicleAdditionalInfo?.IsPolarisVehicle == true)
                    {
                        await SelectOffBrandVehicle(vehicle);
                    }
                }

                // Existing additional properties are replaced only when the service returns some,
                // so a missing result keeps what the vehicle had.
                if (vehicleAdditionalInfo?.AdditionalProperties != null)
                {
                    vehicle.AdditionalProperties = vehicleAdditionalInfo.AdditionalProperties;
                }

                await SaveVehicle();

                if (vehicle.IsGeofenceEnabled)
                {
                    //we need to mark that a youth vehicle was added likewse, in case we need to show the upsell banner
                    await userRepository.Upsert(u =>
                    {
                        u.HasYouthVehicle = true;
                    });
                }
            }
            catch (InvalidOperationException ex)
            {
                exception = ex;
                saveFailureKind = 1;
            }
            catch (Exception ex)
            {
                exception = ex;
                saveFailureKind = 2;
            }

            // A kind of 0 matches neither case and goes on to selection and navigation.
            switch (saveFailureKind)
            {
                case 1:
                    var invalidOperationException = (InvalidOperationException)exception;
                    dialogService.HideLoading();
                    await dialogService.AlertAsync(invalidOperationException.Message,
                        StringResources.DuplicateVehicleVinErrorHeader);
                    return;
                case 2:
                    var e = (Exception)exception;
                    dialogService.HideLoading();
                    var errorMessageTitle = IsEditing
                        ? StringResources.UnableToUpdateVehicle
                        : StringResources.UnableToAddVehicleOrDeviceErrorTitle;
                    // Network failures get a hint to retry with better connectivity and are not
                    // logged; every other failure shows the generic message and is logged with its
                    // exception.
                    if (e.IsNetworkException())
                    {
                        await dialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity,
                            errorMessageTitle);
                    }
                    else
                    {
                        await dialogService.AlertAsync(StringResources.GenericErrorMessage,
                            errorMessageTitle);

                        Splat.LogHost.Log(this).Error(e, "Unable to save vehicle. -- AddOrEditVehicleDetailsPageModel.SaveChanges");
                    }

                    return;
            }

            // After a successful save, the saved vehicle becomes the selected garage member before
            // the spinner closes.
            await garageService.SetSelectedGarageMember(vehicle);

            dialogService.HideLoading();

            if (IsEditing)
            {
                // Since this is the new Garage. Lets go back to the new garage
                App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.EditVehicleDone);
                // An edit returns straight to GarageHomePageModel, skipping any pages in between.
                await navigationService.GoBackTo<GarageHomePageModel>();
                return;
            }

            App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.AddVehicleDone);
            // An add first closes this modal, then acts on the page it came from: the list page
            // pops one more page, the home page publishes a switch to the Home tab, and any other
            // or missing origin does nothing more.
            await navigationService.PopModal();
            switch (addVehicleFromPage)
            {
                case nameof(GarageListPageModel):
                    await navigationService.GoBack();
                    break;
                case nameof(GarageHomePageModel):
                    //switch back to home tab
                    eventHub.Publish(new NavigateToTabMessage(TabType.Home));
                    break;
            }
        }

        /// <summary>
        /// A blank VIN never counts as a duplicate. A match counts only when its Guid differs, so
        /// an edited vehicle keeping its own VIN passes.
        /// </summary>
        async Task<bool> CheckForDuplicate()
        {
            if (string.IsNullOrWhiteSpace(Vin))
            {
                return false;
            }

            var dupVinCheck = await garageService.GetVehicleByVIN(Vin);

            return dupVinCheck != null && dupVinCheck.Guid != vehicle.Guid;
        }

        /// <summary>
        /// The duplicate is reported by throwing InvalidOperationException, which SaveChanges turns
        /// into the duplicate-VIN alert using this message.
        /// </summary>
        async Task SaveVehicle()
        {
            var isDuplicate = await CheckForDuplicate();

            if (isDuplicate)
            {
                throw new InvalidOperationException(StringResources.DuplicateVehicleVinErrorMessage);
            }

            await garageService.UpsertVehicle(vehicle, true, false, true);

            // The analytics event carries the VIN, or the literal text "null" when there is none.
            var dict = new Dictionary<string, string> { { "VIN", Vin ?? "null" } };
            App.Localytics.TagEvent(AnalyticsEventTags.NonUIEvents.VehicleVinAdded, dict);
        }

        /// <summary>
        /// Removes the garage member and then, for geofence-enabled vehicles, deletes each youth
        /// geofence and unlinks it from the vehicle. Any exception goes to DeleteVehicleCommand,
        /// which shows the error.
        /// </summary>
        async Task DeleteVehicle()
        {
            await garageService.DeleteGarageMember(vehicle);

            if (vehicle.IsGeofenceEnabled)
            {
                foreach (var geofenceData in vehicle.VehicleIntegrationProperties.YouthGeofenceData)
                {
                    await geofenceService.DeleteGeofence(geofenceData.GuidKey);
                    await geofenceService.UnassociateGeofenceWithVehicle(geofenceData.GuidKey, vehicle);
                }
            }
        }

        async Task DoVinLookup()
        {
            // A malformed VIN gets a non-blocking alert and returns before the spinner or the
            // loading flag are set.
            if (Vin != null && !Vin.IsValidVin())
            {
                AlertConfig alertConfig = new AlertConfig()
                {
                    Message = StringResources.AddVehicleVinInvalidText,
                    Title = StringResources.AddVehicleVinInvalidHeader,
                    OkText = StringResources.OkString
                };
                dialogService.Alert(alertConfig);
                return;
            }

            dialogService.ShowLoading(StringResources.AddVehicleEnterVinPageModelLoading);
            // IsVinLoading locks the VIN box and keeps IsLoading true for the whole lookup, so
            // selections assigned while filling the form do not start the cascade handlers.
            IsVinLoading = true;

            // The source is passed to GetVinInfo; an error is reported as a timeout below only if
            // this source has not been cancelled.
            var cts = new CancellationTokenSource();
            try
            {
                var vinLookupIssue = 0;
                try
                {
                    var response = await vinService.GetVinInfo(Vin, cts);
                    // A null response means the VIN was not recognized, and HandleBadVin lets the
                    // user retry or continue manually; the finally block still runs after this
                    // return.
                    if (response == null)
                    {
                        dialogService.HideLoading();
                        await HandleBadVin();
                        return;
                    }

                    // The response fills the working vehicle first, then read-only mode is set so
                    // PopulateFieldsFromVehicle takes the single-item path before the detail form
                    // opens.
                    vinService.PopulateVehicleFromVinResponseDto(vehicle, response);
                    IsPopulatedViaVinService = true;
                    await PopulateFieldsFromVehicle(vehicle);
                    ShowDetailFields = true;
                }
                catch (Exception)
                {
                    // Any exception, including one from filling the fields, takes the timeout
                    // path; the message is shown after the spinner is hidden.
                    vinLookupIssue = 1;
                }

                if (vinLookupIssue == 1 && !cts.IsCancellationRequested)
                {
                    dialogService.HideLoading();
                    await HandleVinRequestTimout();
                }
            }
            finally
            {
                // Runs on every exit, including the early return for an unrecognized VIN, so the
                // VIN box unlocks and the spinner closes.
                IsVinLoading = false;
                dialogService.HideLoading();
            }
        }

        async Task HandleBadVin()
        {
            var title = StringResources.AddVehicleEnterVinPageModelVinNotRecognized;
            // The message depends on the SKU; an unlisted SKU gets an empty message.
            var message = AppConfig.AppSku switch
            {
                AppSku.IND => StringResources.AddVehicleEnterVinPageModelVinNotRecognizedMessageInd,
                AppSku.ORV => StringResources.AddVehicleEnterVinPageModelVinNotRecognizedMessageOrv,
                AppSku.SLG => StringResources.AddVehicleEnterVinPageModelVinNotRecognizedMessageSlg,
                _ => string.Empty
            };
            // The try-again text labels the confirming button and continue labels the cancel
            // button, so true means retry.
            var shouldRetry = await dialogService.ConfirmAsync(message, title,
                StringResources.AddVehicleEnterVinPageModelVinLookupErrorTryAgain,
                StringResources.AddVehicleEnterVinPageModelVinLookupErrorContinue);

            if (shouldRetry)
            {
                // Fire the RetryEnterVin event so AddOrEditVehiclePage can go back to the lookup page
                RetryEnterVin?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // Show the detail screen
                ShowDetailFields = true;

                // Select the only category option, assuming there is a single value. If there are multiple options,
                // let the user select one.
                if (SelectedCategory == null)
                {
                    // IsVinLoading is still true here because this runs inside DoVinLookup, so
                    // OnSelectedCategoryChanged returns early; that is why makes are fetched here
                    // directly. ORV has no default category, so no makes load.
                    SelectedCategory = GetDefaultCategory(Categories);
                    // show category if we have a default.
                    if (SelectedCategory != null)
                    {
                        IsMakeLoading = true;
                        var makes = await nadaService.GetMakes(SelectedCategory.CategoryID);
                        Makes = makes;
                        IsMakeLoading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shown for any lookup exception whose cancellation source was not cancelled, with a
        /// single OK button.
        /// </summary>
        async Task HandleVinRequestTimout()
        {
            var title = StringResources.AddVehicleEnterVinPageModelVinLookupError;
            var message = StringResources.AddVehicleEnterVinPageModelVinLookupErrorMessage;

            await dialogService.AlertAsync(message, title, StringResources.OkButtonText);
        }

        /// <summary>
        /// The returned task is discarded, so the handler returns at once and any failure of the
        /// pop is not observed here.
        /// </summary>
        void AddVehicleEventHandler(object? sender, Vehicle vehicle)
        {
            // Close the modal view, even though we're not using the vehicle
            _ = navigationService.PopModal(null, false);
        }

        /// <summary>
        /// Picks a category by SKU with a case-sensitive substring test: IND takes the first name
        /// containing "Motorcycle", SLG the first containing "Auto Cycle", and ORV, other SKUs or a
        /// null list give null.
        /// </summary>
        static Category? GetDefaultCategory(IList<Category>? categories)
        {
            return AppConfig.AppSku switch
            {
                AppSku.ORV => null,
                AppSku.IND => categories?.FirstOrDefault(x => x.CategoryDisplayName.Contains("Motorcycle")),
                AppSku.SLG => categories?.FirstOrDefault(x => x.CategoryDisplayName.Contains("Auto Cycle")),
                _ => null
            };
        }
    }
}
