/*
 * Backs a page where a generator's details are entered or edited and then saved, or where an
 * existing generator is deleted. Navigation supplies the mode and the generator through
 * OnNavigatingTo, and the commands read Generator and PageMode, so that call must come first.
 * NextCommand checks the serial number and fills in a missing health set. It then creates or
 * updates the equipment depending on whether it already exists on the server, makes the result the
 * selected garage member, and navigates home or back by mode. DeleteCommand asks for confirmation,
 * deletes through the garage service, and on success goes back with a flag saying the selected
 * member was deleted.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Equipments;

namespace DalleVik.Portable.PageModels
{
    public class AddOrEditGeneratorDetailsPageModel : PageModelBase
    {
        private readonly IEquipmentService equipmentService;
        private readonly IGarageService garageService;
        private readonly IUserDialogs dialogService;
        private readonly INavigationService navigationService;

        private CommandEx nextCommand;
        private CommandEx backCommand;
        private CommandEx deleteCommand;
        private AddOrEditGeneratorDetailsPageModeValue pageMode;
        private Generator generator;

        public AddOrEditGeneratorDetailsPageModeValue PageMode
        {
            get
            {
                return pageMode;
            }
            // Setting the mode also raises a change for TitleText, because that text is computed
            // from the mode and has no setter of its own to notify.
            protected set
            {
                if (pageMode == value)
                    return;
                pageMode = value;

                RaisePropertyChanged(nameof(TitleText));
                RaisePropertyChanged(nameof(PageMode));
            }
        }

        public Generator Generator
        {
            get
            {
                return generator;
            }
            protected set
            {
                // object.Equals uses the generator's own Equals, so assigning an equal generator,
                // or null over null, raises no change notification.
                if (object.Equals(generator, value))
                    return;

                generator = value;

                RaisePropertyChanged(nameof(Generator));
            }
        }

        /// <summary>
        /// Any mode other than Edit or Add yields an empty title.
        /// </summary>
        public string TitleText
        {
            get
            {
                if (PageMode == AddOrEditGeneratorDetailsPageModeValue.Edit)
                {
                    return StringResources.AddOrEditVehiclePageTitleEditVehicle.SkuCasing();
                }
                else if(PageMode == AddOrEditGeneratorDetailsPageModeValue.Add)
                {
                    return StringResources.AddOrEditVehiclePageTitleAddVehicle.SkuCasing();
                }

                return string.Empty;
            }
        }

        public string DoneToolbarItemText => StringResources.DoneString;

        public AddOrEditGeneratorDetailsPageModel(IEquipmentService equipmentService, IGarageService garageService, IUserDialogs dialogService, INavigationService navigationService)
        {
            this.equipmentService = equipmentService;
            this.garageService = garageService;
            this.dialogService = dialogService;
            this.navigationService = navigationService;
        }
              
        public override Task OnNavigatingTo(object parameter)
        {
            // The as cast gives null both for a missing parameter and for a wrongly typed one, and
            // either case throws, so the page can't open without its arguments.
            var paramObj = parameter as AddGeneratorPageModelArguments;

            if (paramObj == null)
                throw new ArgumentException($"ERROR: {this} requires a navigation parameter of type 'AddGeneratorPageModelArguments'.", nameof(parameter));

            PageMode = paramObj.PageMode;
            Generator = paramObj.Generator;
        
            return Task.CompletedTask;
        }


        /// <summary>
        /// The command is created on first access and cached in nextCommand, so bindings always get
        /// the same instance. When validation fails, the command does nothing beyond the alert that
        /// Validate shows.
        /// </summary>
        public CommandEx NextCommand => nextCommand ?? (nextCommand = new CommandEx(async () =>
        {
            if (Validate(Generator))
            {
                // A generator without a model health set gets one from the garage service before
                // it is saved.
                if (Generator.ConnectedGeneratorData.ModelHealthSet == null)
                    await garageService.UpdateGarageMemberHealthSet(Generator);

                // This holds the generator returned by the server call rather than the edited
                // instance, and that returned object becomes the selected garage member.
                Generator garage;

                // ExistsOnServer chooses update for a generator that is already stored and create
                // for a new one.
                if (Generator.ExistsOnServer)
                {
                    garage = await equipmentService.UpdateEquipment<Generator>(Generator);
                }
                else
                {
                    garage = await equipmentService.CreateEquipment<Generator>(Generator);
                }

                await garageService.SetSelectedGarageMember(garage);

                //Send Localytics event
                App.Localytics.TagEvent(AnalyticsEventTags.RensarenPowerGenerator.Added);

                // After adding, the stack is popped back to HomePage, which skips the pages of the
                // add flow; after editing, only this page is left.
                if (PageMode == AddOrEditGeneratorDetailsPageModeValue.Add)
                {
                    await navigationService.PopToPageAsync<HomePage>();
                }
                else if (PageMode == AddOrEditGeneratorDetailsPageModeValue.Edit)
                {
                    await navigationService.GoBack();
                }
            }
        }));

        public CommandEx BackCommand => backCommand ?? (backCommand = new CommandEx(async () =>
        {
            await navigationService.GoBack();
        }));

        public CommandEx DeleteCommand => deleteCommand ?? (deleteCommand = new CommandEx(async () =>
        {
            // Declining the confirmation returns before any analytics event, loading indicator or
            // deletion.
            bool isConfirm = await dialogService.ConfirmAsync(StringResources.AddOrEditGeneratorPageDeleteGeneratorMessage, StringResources.GlobalAlertConfirm);

            if (!isConfirm)
                return;

            // The flag carries failure out of the try, so navigation happens only after a
            // successful delete. Any exception is caught and shown as an alert instead of being
            // rethrown.
            var hasFailed = false;

            try
            {
                App.Localytics.TagEvent(AnalyticsEventTags.GaragePage.EditGeneratorDelete);
                dialogService.ShowLoading();
                await DeleteGenerator();

            }
            catch
            {
                hasFailed = true;
                await dialogService.AlertAsync(StringResources.AddOrEditGeneratorPageDeleteGeneratorErrorMessage, StringResources.AddOrEditGeneratorPageDeleteGeneratorError);
            }
            finally
            {
                // The loading indicator is hidden on both paths; on failure this happens only
                // after the awaited error alert completes.
                dialogService.HideLoading();
            }

            if (hasFailed)
                return;

            // The flag tells the page being returned to that the selected garage member was
            // removed.
            var parameters = new NavigationParameters
            {
                {
                    "IsSelectedGarageMemberDeleted", true
                }
            };

            await navigationService.GoBack(parameters);
        }));


        /// <summary>
        /// Only the serial number is checked: a null or empty one shows an alert and blocks the
        /// save.
        /// </summary>
        private bool Validate(Generator generator)
        {
            if (string.IsNullOrEmpty(generator.SerialNumber))
            {
                dialogService.Alert(StringResources.AddGeneratorSerialNumberRequired);
                return false;
            }
          
            return true;
        }

        private async Task DeleteGenerator()
        {
            await garageService.DeleteGarageMember(Generator);
        }
    }
}
