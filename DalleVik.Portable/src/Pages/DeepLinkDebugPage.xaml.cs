/*
 * Shows a debug page that lists key/value pairs from the page model in a two-column list, with a
 * Continue button in the list header that runs the model's DoneCommand. The constructor sets the
 * page model as BindingContext before building the content, because the header button copies that
 * context when it is created. The list binds its items to KeyValueList, and each row is a
 * KeyValueCell whose labels bind to Key and Value.
 */
using DalleVik.Portable.PageModels;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class DeepLinkDebugPage : PageBase
    {
        public DeepLinkDebugPage(DeepLinkDebugPageModel pageModel)
        {
            this.BindingContext = pageModel;

            this.Content = this.CreateContent();
        }

        private ListView CreateContent()
        {
            // The template builds a new cell for each row, and that cell's context is the row
            // item, so every item needs Key and Value properties.
            var keyValueTemplate = new DataTemplate(() => new KeyValueCell());

            // HasUnevenRows lets each row take the height of its content, because the cell's only
            // grid row is Auto-sized and long text can wrap.
            var listView = new ListView
            {
                ItemTemplate = keyValueTemplate,
                Header = this.CreateHeader(),
                HasUnevenRows = true,
            };

            listView.SetBinding(ListView.ItemsSourceProperty, nameof(DeepLinkDebugPageModel.KeyValueList));

            return listView;
        }

        private StackLayout CreateHeader()
        {
            // The button sits in the list header rather than in an item row, so it gets the page's
            // BindingContext directly; it keeps whatever value the page holds when the constructor
            // calls CreateContent.
            var button = new Button
            {
                Margin = new Thickness(0, 15),
                Text = "Continue",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                BindingContext = BindingContext,
            };

            button.SetBinding(Button.CommandProperty, nameof(DeepLinkDebugPageModel.DoneCommand));

            return new StackLayout
            {
                Children =
                {
                    button,
                }
            };
        }

        private class KeyValueCell : ViewCell
        {
            public KeyValueCell()
            {
                this.View = this.CreateContainer();
            }

            private Grid CreateContainer()
            {
                var keyLabel = new Label
                {
                    Margin = new Thickness(15),
                };

                keyLabel.SetBinding(Label.TextProperty, nameof(KeyValuePair<string, string>.Key));

                var valueLabel = new Label
                {
                    Margin = new Thickness(15),
                };

                valueLabel.SetBinding(Label.TextProperty, nameof(KeyValuePair<string, string>.Value));

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition
                        {
                            // Two star columns of weight 1 split the row evenly, so the key and
                            // the value each get half the width.
                            Width = new GridLength(1, GridUnitType.Star),
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star),
                        },
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto,
                        },
                    },

                    Children =
                    {
                        { keyLabel, 0, 0 },
                        { valueLabel, 1, 0 },
                    },
                };

                return grid;
            }
        }
    }
}
