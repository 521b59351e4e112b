/*
 * Base page model for editing the name and colour of one map entity over an embedded map preview.
 * The constructor builds a MapViewModel from the style plugin plus any entity plugins; rotation
 * and tilt are turned off. OnNavigatedTo takes the entity as Model and remembers its original name
 * and colour. Edits change Model directly, and colour changes can be previewed through plugins
 * that support it. BackCommand puts the original values back before closing. SaveCommand runs
 * ExecuteSave, which checks the name and calls the subclass's SaveModel. All plugins are cleaned
 * up when the page disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Map.Mapbox;

namespace DalleVik.Portable.PageModels
{
    public abstract class EditMapEntityPageModel : PageModelBase
    {
        readonly IUserDialogs userDialogs;
        CommandEx backCommand;
        CommandEx saveCommand;
        List<MapPlugin> mapPlugins;
        ModelBase model;
        string originalName;
        EntityColor? originalColor;
        MapViewModel mapViewModel;

        public EditMapEntityPageModel(
            MapStylePlugin mapStylePlugin,
            IUserDialogs userDialogs,
            IThreadInvocationHelper threadHelper, 
            params MapPlugin[] entityMapPlugins)
        {
            // The style plugin is always first, and the entity plugins follow in the order passed;
            // the same list is handed to the map and used later for cleanup.
            mapPlugins = new List<MapPlugin>
            {
                mapStylePlugin
            };
            mapPlugins.AddRange(entityMapPlugins);

            MapViewModel = new MapViewModel(threadHelper, mapPlugins.ToArray(), 
                true)
            {
                RotationEnabled = false,
                TiltEnabled = false
            };
            this.userDialogs = userDialogs;
        }

        public virtual ModelBase Model
        {
            get
            {
                return model;
            }
            set
            {
                if (Equals(model, value))
                {
                    return;
                }

                model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Captured at navigation so that BackCommand can undo edits made directly on Model. The
        /// setter is protected, so only this class and subclasses set it.
        /// </summary>
        public string OriginalName
        {
            get
            {
                return originalName;
            }
            protected set
            {
                if (string.Equals(originalName, value, StringComparison.Ordinal))
                {
                    return;
                }
                
                originalName = value;
                RaisePropertyChanged(nameof(OriginalName));
            }
        }

        public EntityColor? OriginalColor
        {
            get
            {
                return originalColor;
            }
            protected set
            {
                if (Equals(OriginalColor, value))
                {
                    return;
                }
                
                originalColor = value;
                RaisePropertyChanged(nameof(OriginalColor));
            }
        }

        public MapViewModel MapViewModel
        {
            get
            {
                return mapViewModel;
            }
            set
            {
                if (Equals(mapViewModel, value))
                {
                    return;
                }

                mapViewModel = value;

                RaisePropertyChanged(nameof(MapViewModel));
            }
        }

        public virtual bool CanRedraw => false;

        public CommandEx BackCommand
        {
            get
            {
                return backCommand ?? (backCommand = new CommandEx(async () =>
                {
                    if (Model != null)
                    {
                        // Edits are written straight into Model while the user works, so
                        // cancelling has to restore the captured name and colour before closing.
                        Model.Color = OriginalColor;
                        Model.Name = OriginalName;
                    }
                    await PopModal();
                }));
            }
        }

        public CommandEx SaveCommand
        {
            get
            {
                return saveCommand ?? (saveCommand = new CommandEx(async () =>
                {
                    await ExecuteSave();
                }));
            }
        }

        public void PreviewModelColorChange(EntityColor color)
        {
            if (Model != null)
            {
                // Only plugins that implement IMapPluginWithColorPreview are told, keyed by the
                // model's GuidKey. The model's stored colour is not changed here.
                foreach (var plugin in MapViewModel.Plugins.OfType<IMapPluginWithColorPreview>())
                {
                    plugin.PreviewColorChange(Model.GuidKey, color);
                }
            }
        }

        public override Task OnDisappearing()
        {
            // Every plugin in the list is cleaned up, the style plugin included, each time the
            // page disappears.
            foreach (var plugin in mapPlugins)
            {
                plugin.CleanUp();
            }
            return base.OnDisappearing();
        }

        protected async virtual Task ExecuteSave()
        {
            if (Model != null)
            {
                // A blank or whitespace name shows an alert and returns without popping, so the
                // user stays on the page to correct it.
                if (string.IsNullOrWhiteSpace(Model.Name))
                {
                    await userDialogs.ShowAlertMessage(StringResources.NameCannotBeEmptyText);
                    return;
                }
                await SaveModel();
            }

            // With no Model the modal is popped without saving anything.
            await PopModal();
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // A parameter that is not a ModelBase leaves Model and the original values unchanged.
            if (navEventArgs.Parameter is ModelBase)
            {
                Model = (ModelBase)navEventArgs.Parameter;
                OriginalName = Model.Name;
                OriginalColor = Model.Color;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called only after the name check passes, so implementations can rely on Model being
        /// non-null with a non-blank name.
        /// </summary>
        public abstract Task SaveModel();
    }
}
