/*
 * Shows a searchable list of key/value options and reports the tapped one back to its page model.
 * The constructor builds a search bar above a list. Both are bound by property name to whatever
 * BindingContext the page gets, so typing flows to TextChangedCommand and SearchText while the
 * list shows SearchResults. Tapping a row passes its Key to SetSelection and then runs
 * DoneCommand. Cancelling goes through CancelCommand, from the back button and, on iOS, from a
 * toolbar item.
 */
using System.Collections.Generic;
using System.Windows.Input;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace DalleVik.Portable.Pages
{
    public class CountryRegionSelectionPage : PageBase, INavigationPageConfig
    {
        /// <summary>
        /// Static, so every page instance built reassigns it, and it points at the list of the most
        /// recently created page.
        /// </summary>
        public static ListView OptionListView;
        private CountryRegionSelectionPageModel pageModel;
        private ExtendedSearchBar searchBar;

        public CountryRegionSelectionPage(CountryRegionSelectionPageModel pageModel)
        {
            this.pageModel = pageModel;
            
            this.Content = this.CreateSearchFilterPageGrid();

            // Read once at construction; later changes to OptionsTitleText do not update the
            // title.
            this.Title = this.pageModel.OptionsTitleText;

            if (Device.RuntimePlatform == "iOS")
            {
                var cancelToolbarItem = new CancelToolbarItem();
                // Bound by name, so the command resolves against the toolbar item's binding
                // context rather than being taken from pageModel as BackButtonCommand is.
                cancelToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("CancelCommand"));
                this.ToolbarItems.Add(cancelToolbarItem);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public BackButtonStyle BackButtonStyle
        {
            get { return BackButtonStyle.Cancel; }
        }

        public CommandEx BackButtonCommand
        {
            get { return this.pageModel.CancelCommand; }
        }

        private View CreateSearchFilterPageGrid()
        {
            var layout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Gray
            };

            searchBar = new ExtendedSearchBar
            {
                Placeholder = this.pageModel.OptionsSearchText,
                BackgroundColor = ColorPalette.White,
                BarBackgroundColor = ColorPalette.Transparent,
                ShowCancelButton = false,
                SearchBarStyle = SearchBarStyle.Default,
                IconColor = ColorPalette.Black,
                PlaceholderColor = ColorPalette.Black,
                TextColor = ColorPalette.Black,
                FontSize = FontHelper.Medium
            };
            
            var template = new DataTemplate(typeof(ExtendedTextCell));
            // Each row shows the pair's Value as its main text and the Key as detail; for example,
            // a pair with Key "CA" and Value "Canada" shows "Canada" with "CA" beneath.
            template.SetBinding(TextCell.TextProperty, new Binding("Value"));

            template.SetBinding(TextCell.DetailProperty, new Binding("Key"));
            template.SetValue(TextCell.TextColorProperty, Color.Black);
            template.SetValue(TextCell.DetailColorProperty, Color.Black);
            template.SetValue(ExtendedTextCell.SeparatorColorProperty, Color.Black);
            template.SetValue(ExtendedTextCell.FontSizeProperty, FontHelper.Medium);


            OptionListView = new ListView
            {
                BackgroundColor = ColorPalette.White,
                ItemTemplate = template,
                SeparatorColor = ColorPalette.Black
            };
            OptionListView.ItemSelected += (sender, e) =>
            {
                // don't do anything if we just de-selected the row.
                if (e.SelectedItem != null)
                {
                    // The cast requires SearchResults to hold KeyValuePair<string, string> items;
                    // any other item type throws here.
                    var pair = (KeyValuePair<string, string>)e.SelectedItem;
                    var val = pair.Key;

                    // The key is stored before DoneCommand runs, so the done step sees the new
                    // selection. Clearing SelectedItem next raises ItemSelected again with null,
                    // which the check above ignores, and no row stays highlighted.
                    this.pageModel.SetSelection(val);

                    ((ListView)sender).SelectedItem = null;
                    this.pageModel.DoneCommand.Execute(null);
                }
            };

            OptionListView.SetBinding(ListView.ItemsSourceProperty, new Binding("SearchResults"));

            layout.Children.Add(searchBar);
            layout.Children.Add(OptionListView);

            // Content is set here and the same layout is returned, so the constructor's assignment
            // sets the same object again.
            this.Content = layout;

            searchBar.SetBinding(ExtendedSearchBar.TextChangedCommandProperty, "TextChangedCommand");
            searchBar.SetBinding(ExtendedSearchBar.CancelledCommandProperty, "CancelSearchCommand");
            searchBar.SetBinding(SearchBar.TextProperty, "SearchText");

            return this.Content;
        }
    }
}
