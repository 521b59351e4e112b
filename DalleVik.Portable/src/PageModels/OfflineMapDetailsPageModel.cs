/*
 * Shows the details of one offline map, received as the navigation parameter, with commands to
 * delete it or go back. Deleting asks for confirmation and shows a loading indicator around the
 * service call. It then closes the page on success, or shows an error alert otherwise.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Acr.UserDialogs;
using Akavache;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class OfflineMapDetailsPageModel : PageModelBase
    {
        private CommandEx deleteDownloadCommand;
        private CommandEx backCommand;

        private IOfflineMapService offlineMapService;
        private IUserDialogs dialogService;

        public OfflineMapDetailsPageModel(IOfflineMapService offlineMapService, IUserDialogs dialogService)
        {
            this.offlineMapService = offlineMapService;
            this.dialogService = dialogService;
        }

        private OfflineMap mapDownload;
        public OfflineMap MapDownload
        {
            get
            {
                return mapDownload;
            }

            set
            {
                if (Equals(mapDownload, value))
                {
                    return;
                }

                this.mapDownload = value;
                RaisePropertyChanged(nameof(MapDownload));
            }
        }

        public CommandEx DeleteCommand
        {
            get
            {
                // Created once and cached. If the user cancels the confirmation, the command ends
                // with nothing changed.
                return this.deleteDownloadCommand ?? (this.deleteDownloadCommand = new CommandEx(async () =>
                {
                    if (await this.dialogService.ConfirmAsync(StringResources.DeleteMapConfirmationText, null, StringResources.ConfirmText, StringResources.CancelString))
                    {
                        this.dialogService.ShowLoading();

                        // Stays false when the service throws, so a logged exception ends in the
                        // same error alert as a false result.
                        var deleted = false;
                        try
                        {
                            deleted = await this.offlineMapService.DeleteOfflineMap(this.MapDownload);
                        }
                        catch (Exception e)
                        {
                            this.Log().Warn(e, "Error deleting offline map.");
                        }
                        finally
                        {
                            // Runs whether the delete succeeded, returned false or threw, so the
                            // indicator never stays on screen.
                            this.dialogService.HideLoading();
                        }

                        if (deleted)
                        {
                            // The page closes only after a confirmed successful delete.
                            await PopModal();
                        }
                        else
                        {
                            await this.dialogService.AlertAsync(StringResources.OfflineMapPageErrorDeleting);
                        }
                    }
                }));
            }
        }

        public CommandEx BackCommand
        {
            get
            {
                return this.backCommand ?? (this.backCommand = new CommandEx(() =>
                {
                    return this.PopModal();
                }));
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // A parameter that is not an OfflineMap becomes null, which clears MapDownload.
            var data = parameter as OfflineMap;
            this.MapDownload = data;
            return Task.CompletedTask;
        }
    }
}
