/*
 * Shows a color passed in through navigation and hands the current SelectedColor back to the
 * previous page on the way back.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class ColorPickerPageModel : PageModelBase
    {

        private readonly INavigationService navigationService;
        private EntityColor? selectedColor;

        public ColorPickerPageModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public EntityColor? SelectedColor
        {
            get => selectedColor;
            set
            {
                if (Equals(SelectedColor, value))
                {
                    return;
                }

                selectedColor = value;
                RaisePropertyChanged(nameof(SelectedColor));
            }

        }

        public override Task OnNavigatingTo(object parameter)
        {
            // The as-cast gives null for any parameter that is not an EntityColor, which clears
            // the selection.
            SelectedColor = parameter as EntityColor?;
            return base.OnNavigatingTo(parameter);
        }

        /// <summary>
        /// Hands the selection back, possibly null, as the result of the back navigation.
        /// </summary>
        public CommandEx BackCommand => new CommandEx(async () =>
        {
            await navigationService.GoBack(SelectedColor);
        });

    }
}
