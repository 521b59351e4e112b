/*
 * Shows a search page for dealers whose list rows display each dealer's name and, when location is
 * enabled, a distance. Each time the page appears it builds two row templates and binds the list's
 * item template to the page model's HasLocationEnabled flag. That way the list switches between
 * the two templates as the flag changes. The stored location service feeds the distance converter.
 */
#region

using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

#endregion

namespace DalleVik.Portable.Pages
{
    public partial class DealersSearchPage : PageBase
    {
        /// <summary>
        /// Kept for the distance converter created in OnAppearing.
        /// </summary>
        private readonly ILocationService locationService;

        public DealersSearchPage(DealersSearchPageModel pageModel, ILocationService locationService)
        {
            InitializeComponent();
            BindingContext = pageModel;
            this.locationService = locationService;
            Title = StringResources.DealersSearchPageTitle.SkuCasing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Two separate instances, so the distance binding below is added to only one of them.
            var noDealerDistanceTemplate = CreateBaseTemplate();
            var showDealerDistanceTemplate = CreateBaseTemplate();
            // The row description takes GeoCoordinate, converts it to a distance from the user,
            // then formats it in mi/km using "F1".
            showDealerDistanceTemplate.SetBinding(LabelLabelCell.DescriptionProperty,
                new Binding("GeoCoordinate", BindingMode.Default,
                    new DistanceToUserConverter(this.locationService),
                    new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.NumberAndUnits)));

            // True selects the template with distance, false the name-only one.
            resultList.SetBinding(ListView.ItemTemplateProperty, "HasLocationEnabled", BindingMode.Default,
                new SourceToTargetTypeConverter<bool, DataTemplate>(showDistance =>
                    showDistance ? showDealerDistanceTemplate : noDealerDistanceTemplate));

            // Only focuses when the search bar exists.
            searchBar?.ForceFocus();
        }
        
        private DataTemplate CreateBaseTemplate()
        {
            var template = new DataTemplate(() => new LabelLabelCell { CellOrientation = StackOrientation.Horizontal });
            // Shows the dealer's Name converted to title case.
            template.SetBinding(LabelLabelCell.TitleProperty, "Name", BindingMode.Default, new StringToTitleCaseConverter());

            return template;
        }
    }
}
