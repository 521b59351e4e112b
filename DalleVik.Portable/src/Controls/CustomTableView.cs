/*
 * Builds a single-column, table-like grid one row at a time. The constructor adds a 1-unit top
 * border row. Each AddCell or AddView call appends a fixed-height row for the item and, unless the
 * separator is None, a 1-unit separator row beneath it. The currentRow counter is the shared
 * cursor: after every call it equals RowDefinitions.Count, which is the index the next item will
 * take.
 */
using DalleVik.Portable.Controls.Buttons;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class CustomTableView : Grid
    {
        public const int DefaultRowHeight = 44;
        public const int DefaultSeparatorMargin = 15;
        /// <summary>
        /// Example: the constructor leaves this at 1, and AddView with the default separator puts
        /// the view in row 1 (height 44) and the line in row 2, ending at 3.
        /// </summary>
        int currentRow = 0;

        public CustomTableView()
        {
            Padding = 0;
            RowSpacing = 0;
            ColumnSpacing = 0;
            Margin = 0;

            RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Absolute)
                }
            };
            Children.Add(new BorderLine(), 0, 0);
            currentRow++;
        }

        /// <summary>
        /// Only cell.View is placed in the grid; the height request is applied to that view before
        /// it is added.
        /// </summary>
        public void AddCell(ViewCell cell, string styleId, bool isInheritingTableBindingContext = true, double height = DefaultRowHeight, CommandEx command = null, object commandParameter = null, CustomTableViewSeparatorType separator = CustomTableViewSeparatorType.DefaultMargin)
        {
            AddGridRow(height);
            cell.View.HeightRequest = height;
            cell.IsEnabled = true;

            if (isInheritingTableBindingContext)
            {
                // The context is copied from the table at the time of the call, so the table's
                // BindingContext must already be set for items to receive it.
                cell.BindingContext = BindingContext;
            }

            AddItemWithOptions(cell.View, styleId, command: command, commandParameter: commandParameter, separator);
            currentRow++;
        }

        public void AddView(View view, string styleId, bool isInheritingTableBindingContext = true, double height = DefaultRowHeight, CommandEx command = null, object commandParameter = null, CustomTableViewSeparatorType separator = CustomTableViewSeparatorType.DefaultMargin)
        {
            AddGridRow(height);
            view.HeightRequest = height;

            if (isInheritingTableBindingContext)
            {
                view.BindingContext = BindingContext;
            }

            AddItemWithOptions(view, styleId, command: command, commandParameter: commandParameter, separator);
            currentRow++;
        }

        private void AddGridRow(double height)
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(height, GridUnitType.Absolute) });
        }

        private void AddItemWithOptions(View view, string styleId, CommandEx command = null, object commandParameter = null, CustomTableViewSeparatorType separator = CustomTableViewSeparatorType.DefaultMargin)
        {
            if (command != null)
            {
                // A transparent, full-size button is added to the row before the view, so it lies
                // underneath. Making the view input-transparent lets taps fall through to the
                // button, which runs the command with commandParameter.
                Button selectionButton = CreateButton(command, commandParameter);
                selectionButton.StyleId = styleId;
                Children.Add(selectionButton, 0, currentRow);
                view.InputTransparent = true;
            }

            Children.Add(view, 0, currentRow);

            if (separator != CustomTableViewSeparatorType.None)
            {
                // The separator takes the next row, so the cursor advances here as well as in the
                // caller.
                currentRow++;
                AddGridRow(1);
                var borderMargin = separator == CustomTableViewSeparatorType.DefaultMargin ? new Thickness(DefaultSeparatorMargin, 0, 0, 0) : new Thickness(0, 0, 0, 0);
                var borderLine = new BorderLine { Margin = borderMargin };
                Children.Add(borderLine, 0, currentRow);
            }
        }

        private Button CreateButton(CommandEx command, object commandParameter = null)
        {
            var button = new ButtonPrimary()
            {
                BackgroundColor = ColorPalette.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Command = command,
                CommandParameter = commandParameter,
                Elevation = 0,
                BorderWidth = 0,
            };
            return button;
        }
    }
}
