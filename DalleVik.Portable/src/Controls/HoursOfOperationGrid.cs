/*
 * Shows a week of opening hours as a two-column table with the day name on the left and its hours
 * on the right. Binding a non-null WeekHours triggers a rebuild. The rebuild removes every
 * existing label, prepares the per-day lookup, and then adds one row for each day code in order.
 * The row for today is drawn in bold. The constructor fixes the layout: seven 20-unit rows and a
 * 1:2 column split.
 */
namespace DalleVik.Portable.Controls
{
    #region using

    using System;
    using DalleVik.Portable.Models;
    using Xamarin.Forms;

    #endregion

    public class HoursOfOperationGrid : Grid
    {
        #region Bindable properties

        /// <summary>
        /// Defaults to two-way binding. The change callback rebuilds the labels only for a non-null
        /// value, so clearing the binding to null leaves the previous week's labels on screen.
        /// </summary>
        public static BindableProperty WeekHoursProperty = BindableProperty.Create(nameof(WeekHours),
                                                                                   typeof(WeekHours),
                                                                                   typeof(HoursOfOperationGrid),
                                                                                   null,
                                                                                   BindingMode.TwoWay,
                                                                                   propertyChanged: (bindable, oldValue, newValue) =>
                                                                                   {
                                                                                       if(newValue != null)
                                                                                       {
                                                                                           ((HoursOfOperationGrid)bindable).CreateDayHoursLabels((WeekHours)newValue);
                                                                                       }
                                                                                   });

        #endregion

        #region Properties

        /// <summary>
        /// The equality check skips SetValue when the same WeekHours instance, or an equal one, is
        /// assigned again, so no redundant rebuild is triggered from code.
        /// </summary>
        public WeekHours WeekHours
        {
            get => (WeekHours)GetValue(WeekHoursProperty);
            set
            {
                if(Equals(WeekHours, value))
                {
                    return;
                }
                SetValue(WeekHoursProperty, value);
                OnPropertyChanged(nameof(WeekHours));
            }
        }

        #endregion


        #region Helper Methods

        /// <summary>
        /// Runs from the property-changed callback, where the bindable property already holds the
        /// new value, so the WeekHours property and the argument refer to the same object.
        /// </summary>
        private void CreateDayHoursLabels(WeekHours weekHours)
        {
            string dayCode = string.Empty;
            string dayCodeText = string.Empty;
            string hourText = string.Empty;

            // Clearing first keeps repeated bindings from stacking label pairs on top of the old
            // ones in the same cells.
            Children.Clear();

            // Must run before HoursByDay is read below, since the loop indexes that lookup by each
            // day code.
            WeekHours.InitializeHoursByDay();

            // If there are no operating hours, the grid stays empty after the clear above.
            if(WeekHours.HasOperatingHours)
            {
                for(int i = 0; i < WeekHours.DayCodes.Length; i++)
                {
                    // A day code that is missing from HoursByDay, or any other failure while
                    // building its labels, drops only that row; the loop moves on to the next day.
                    try
                    {
                        dayCode = WeekHours.DayCodes[i];
                        dayCodeText = WeekHours.HoursByDay[dayCode].Day;
                        hourText = WeekHours.HoursByDay[dayCode].HoursDisplay;

                        Label label = new Label()
                        {
                            Text = dayCodeText,
                            FontSize = FontHelper.Small
                        };

                        Label hours = new Label()
                        {
                            Text = hourText,
                            FontSize = FontHelper.Small,
                            HorizontalOptions = LayoutOptions.End
                        };

                        // Compares the display text with the English enum name of the current day.
                        // For example, on a Monday, DayOfWeek.ToString() gives "Monday", so only a
                        // Day value of exactly "Monday" is bolded; abbreviations or other casing
                        // never match.
                        if(WeekHours.HoursByDay[dayCode].Day == DateTime.Now.DayOfWeek.ToString())
                        {
                            label.FontAttributes = FontAttributes.Bold;
                            hours.FontAttributes = FontAttributes.Bold;
                        }

                        // Row i follows the position in DayCodes, so the first code goes in row 0
                        // and the seventh in row 6.
                        Children.Add(label, 0, i);
                        Children.Add(hours, 1, i);
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        #region Constructors

        public HoursOfOperationGrid()
        {
            Margin = 0;
            Padding = 0;
            ColumnSpacing = 10;
            RowSpacing = 5;

            // Seven fixed rows, one for each day in a week, each 20 units high with 5 units of
            // spacing between them.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{Height = 20},
                new RowDefinition{Height = 20},
                new RowDefinition{Height = 20},
                new RowDefinition{Height = 20},
                new RowDefinition{Height = 20},
                new RowDefinition{Height = 20},
                new RowDefinition{Height = 20},
            };

            // Star sizing splits the width 1:2 after the 10-unit column gap. For example, 310
            // units of width leaves 300, giving 100 for the day and 200 for the hours.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition{Width = new GridLength(2, GridUnitType.Star)},
            };
        }

        #endregion
    }
}
