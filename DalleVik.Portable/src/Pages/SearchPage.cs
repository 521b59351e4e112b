/*
 * Builds the search screen entirely in code. A header row holds a back button and a search bar,
 * with a voice button added on some platforms. Below it sits a result list, with a message
 * overlaid on it when the list is empty. Search text, results, the no-results text and the
 * commands all reach the page model through bindings by property name, not direct calls. Each
 * result row bolds the leading part that matches the search bar's current text, and the bar takes
 * focus when the page appears and releases it when the page disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Grid = Xamarin.Forms.Grid;

namespace DalleVik.Portable.Pages
{
    public class SearchPage : PageBase
    {
        /// <summary>
        /// Kept in addition to the base class's copy so that StringToFormattedText and the layout
        /// code can use the concrete model type.
        /// </summary>
        private readonly SearchPageModel pageModel;
        /// <summary>
        /// Assigned while the constructor builds the layout and read by the lifecycle handlers and
        /// by StringToFormattedText, which uses its Text for highlighting.
        /// </summary>
        private ExtendedSearchBar searchBar;

        public SearchPage(SearchPageModel pageModel) : base(pageModel)
        {
            this.pageModel = pageModel;

            // The whole visual tree is built once here, so searchBar is already set before any
            // appearing or disappearing event can run.
            this.Content = this.CreateSearchPageGrid();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The null check only matters if these handlers run before the layout exists.
            if (this.searchBar != null)
            {
                this.searchBar.ForceFocus();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (this.searchBar != null)
            {
                this.searchBar.Unfocus();
            }
        }

        private Grid CreateSearchPageGrid()
        {
            // The grid has two rows: a fixed 44-unit header and a star row that takes the
            // remaining height for the results. Its three header columns are 28 units for back, a
            // star width for search and 30 units for voice. Top padding takes the first of three
            // platform values (20), while the other two platforms get 0.
            var searchPageGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(44, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(28, GridUnitType.Absolute)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(30, GridUnitType.Absolute)
                    }
                },
                Padding = new Thickness(0, LegacyFunctions.OnPlatform(20, 0, 0), 0, 0),
                BackgroundColor = ColorPalette.Black,
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            var backBtn = new XLabs.Forms.Controls.ImageButton()
            {
                ImageSource = "IconBackArrow.png",
                BackgroundColor = ColorPalette.Transparent,
                BorderColor = ColorPalette.Transparent,
                BorderWidth = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TranslationX = LegacyFunctions.OnPlatform(2, 5, 5),
                ImageWidthRequest = 20,
                ImageHeightRequest = 20,
                HeightRequest = 38,
                WidthRequest = 30,
                AutomationId = "btnBack"
            };
            // Binding paths are plain property names resolved against the page's binding context;
            // nameof only supplies the string, so renaming the model property keeps this in step.
            backBtn.SetBinding(Button.CommandProperty, nameof(this.pageModel.BackCommand));
            searchPageGrid.Children.Add(backBtn, 0, 0);

            // Padded background box placed in the same cell as the transparent search bar, so it
            // shows as a coloured strip behind the text.
            var searchEntryFrame = new ContentView
            {
                Content = new BoxView
                {
                    BackgroundColor = ColorPalette.SearchBarBackground
                },
                Padding = new Thickness(LegacyFunctions.OnPlatform(10, 15, 15), LegacyFunctions.OnPlatform(8, 5, 5)),
                VerticalOptions = LayoutOptions.Center
            };

            this.searchBar = new ExtendedSearchBar
            {
                Placeholder = StringResources.SearchByLocation,
                BackgroundColor = ColorPalette.Transparent,
                FontFamily = CustomFontFamily.ItalicStandard,
                BarBackgroundColor = ColorPalette.Transparent,
                ShowCancelButton = false,
                SearchBarStyle = SearchBarStyle.Prominent,
                TextColor = ColorPalette.SemiTransparentWhite85,
                VerticalOptions = LayoutOptions.Center
            };
            // Text changes are forwarded to the model's command, while the TwoWay text binding
            // below keeps SearchText and the bar in sync in both directions.
            searchBar.SetBinding(ExtendedSearchBar.TextChangedCommandProperty, nameof(this.pageModel.TextChangedCommand));
            searchBar.SetBinding(SearchBar.TextProperty, nameof(this.pageModel.SearchText), mode: BindingMode.TwoWay);

            // On the platforms where this yields true, column 2 holds a voice button and the
            // search bar stays in column 1. On the other platform the bar widens over columns 1
            // and 2 instead.
            if (LegacyFunctions.OnPlatform(false, true, true))
            {
                searchPageGrid.Children.Add(searchEntryFrame, 1, 0);
                searchPageGrid.Children.Add(this.searchBar, 1, 0);

                var voiceBtn = new XLabs.Forms.Controls.ImageButton()
                {
                    ImageSource = "IconMic.png",
                    BackgroundColor = ColorPalette.Transparent,
                    BorderColor = ColorPalette.Transparent,
                    BorderWidth = 0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TranslationX = -7,
                    ImageWidthRequest = 20,
                    ImageHeightRequest = 20,
                    HeightRequest = 38,
                    WidthRequest = 30
                };
                // The binding path must match the model property's exact spelling, or the button
                // gets no command.
                voiceBtn.SetBinding(Button.CommandProperty, nameof(this.pageModel.VoiceSearchTappedCmmand));
                searchPageGrid.Children.Add(voiceBtn, 2, 0);
            }
            else
            {
                // Here the right and bottom arguments are exclusive. (1, 3, 0, 1) therefore covers
                // columns 1 and 2 of row 0.
                searchPageGrid.Children.Add(searchEntryFrame, 1, 3, 0, 1);
                searchPageGrid.Children.Add(this.searchBar, 1, 3, 0, 1);
            }


            // The factory runs once per created cell, so each row gets its own controls. Its
            // columns are a 15-unit icon, star-width text, and a distance column sized to its
            // content.
            var bookingInfoViewTemplate = new DataTemplate(() =>
            {
                var bookingItemGrid = new Grid
                {
                    BackgroundColor = ColorPalette.White,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(15, GridUnitType.Absolute)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = GridLength.Auto
                        }
                    },
                    ColumnSpacing = 15,
                    Padding = new Thickness(12, 0, 15, 0)
                };

                var image = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 15,
                    WidthRequest = 15,
                    AutomationId = "imgSearchResult"
                };
                // The result's Type passes through ResultTypeToIconSource. A null file name leaves
                // the image empty but keeps its 15-unit column.
                image.SetBinding(Image.SourceProperty, new Binding(nameof(SearchResult.Type), converter: new SourceToTargetTypeConverter<SearchResultType, string>(this.ResultTypeToIconSource)));

                var label = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    AutomationId = "txtSearchLocation"
                };
                // The result's Content is split into a bold matched prefix and a plain remainder
                // by StringToFormattedText.
                label.SetBinding(Label.FormattedTextProperty, nameof(SearchResult.Content), converter: new SourceToTargetTypeConverter<string, FormattedString>(this.StringToFormattedText));

                var distanceLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontFamily = CustomFontFamily.DefaultLabel,
                    FontSize = 12,
                    TextColor = ColorPalette.SemiTransparentBlack50,
                    AutomationId = "txtSearchDistance"
                };
                distanceLabel.SetBinding(Label.TextProperty, nameof(SearchResult.DistanceFromMe), converter: new DistanceConverter());
                // Visibility is bound to the same DistanceFromMe property through
                // NotNullToBoolConverter, while its text comes through DistanceConverter.
                distanceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(SearchResult.DistanceFromMe), converter: new NotNullToBoolConverter());

                bookingItemGrid.Children.Add(image, 0, 0);
                bookingItemGrid.Children.Add(label, 1, 0);
                bookingItemGrid.Children.Add(distanceLabel, 2, 0);

                return new ViewCell { View = bookingItemGrid };
            });

            var searchResultsList = new ListView
            {
                BackgroundColor = ColorPalette.LightGray,
                ItemTemplate = bookingInfoViewTemplate,
                Footer = new Label()
            };
            // The selected item is cast to SearchResult and passed to the model's command.
            // ItemSelected fires only when the selection changes, and this page never clears the
            // selection.
            searchResultsList.ItemSelected += (sender, e) => { this.pageModel.ResultTappedCommand.Execute((SearchResult)e.SelectedItem); };
            searchResultsList.SetBinding(ListView.ItemsSourceProperty, nameof(this.pageModel.SearchResults));
            // Removes the list from the accessibility tree.
            searchResultsList.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

            // The list spans all three columns of the lower row. The no-results view is added to
            // the same cell afterwards, so it draws on top of the list.
            searchPageGrid.Children.Add(searchResultsList, 0, 3, 1, 2);

            var noResultsLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontFamily = CustomFontFamily.DefaultLabel
            };

            var noResultsContentView = new ContentView
            {
                Content = noResultsLabel,
                Padding = new Thickness(30, 50)
            };

            noResultsLabel.SetBinding(Label.TextProperty, nameof(this.pageModel.NoResultsText));

            // Visible when SearchResults is null or has no items, through a lambda that treats the
            // bound value as IEnumerable<object>.
            noResultsContentView.SetBinding(VisualElement.IsVisibleProperty, nameof(this.pageModel.SearchResults), converter: new SourceToTargetTypeConverter<IEnumerable<object>, bool>(l => l == null || !l.Any()));

            searchPageGrid.Children.Add(noResultsContentView, 0, 3, 1, 2);

            return searchPageGrid;
        }

        /// <summary>
        /// Only TrailSystem results get an icon file. Location and any other value return null.
        /// </summary>
        private string ResultTypeToIconSource(SearchResultType resultType)
        {
            switch (resultType)
            {
                case SearchResultType.Location:
                    return null;
                case SearchResultType.TrailSystem:
                    return "IconRideArea.png";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Counts how many leading characters of the lowercased search text and result match, then
        /// bolds that many characters of the original content and leaves the rest in the entry
        /// font. With search "osl" and content "Oslo S", all three characters match, giving bold
        /// "Osl" and plain "o S". With "ox", the match stops at x, giving bold "O" and plain "slo
        /// S".
        /// </summary>
        private FormattedString StringToFormattedText(string content)
        {
            var formattedText = new FormattedString();
            // The search bar's text is read at conversion time, not from the binding, so the
            // result depends on what the bar holds when the cell is bound.
            var searchText = this.searchBar.Text.ToLower();
            var listItemText = content.ToLower();
            var searchTextCount = 0;

            for (int i = 0; i < searchText.Length; i++)
            {
                // The loop stops at the first mismatch or at the end of the content.
                // searchTextCount therefore never exceeds content.Length, which keeps both
                // Substring calls in range.
                if (i >= listItemText.Length || searchText[i] != listItemText[i])
                {
                    break;
                }

                searchTextCount++;
            }

            // The slices come from the original content, so the displayed casing is kept even
            // though the comparison ignored case.
            var boldText = content.Substring(0, searchTextCount);
            // The remaining length is content.Length minus the prefix. It is 0 when the whole
            // content matched, which yields an empty plain span.
            var lightText = content.Substring(searchTextCount, content.Length - searchTextCount);

            formattedText.Spans.Add(new Span
            {
                Text = boldText,
                FontFamily = CustomFontFamily.Bolder
            });

            formattedText.Spans.Add(new Span
            {
                Text = lightText,
                FontFamily = CustomFontFamily.DefaultEntry
            });

            return formattedText;
        }
    }
}
