/*
 * A three-column row: a bold status label, today's hours, and a chevron. Each binding uses the
 * grid itself as its source, so users set or bind StatusText, HoursText, HoursVisible and
 * ShowHours on the grid rather than through its BindingContext. HoursVisible and ShowHours are
 * independent. The first only hides the hours label. The second only turns the chevron, and it
 * shows or hides nothing by itself.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// A dealer's opening status for today, today's hours when open, and a chevron that points up
    /// while the week's hours are shown.
    /// </summary>
    public class TodaysHoursStatusGrid : Grid
    {
        public static readonly BindableProperty StatusTextProperty = BindableProperty.Create(nameof(StatusText), typeof(string), typeof(TodaysHoursStatusGrid));

        public static readonly BindableProperty HoursTextProperty = BindableProperty.Create(nameof(HoursText), typeof(string), typeof(TodaysHoursStatusGrid));

        public static readonly BindableProperty HoursVisibleProperty = BindableProperty.Create(nameof(HoursVisible), typeof(bool), typeof(TodaysHoursStatusGrid), false);

        /// <summary>
        /// The callback turns the chevron to 270 degrees when the value is true and back to 90 when
        /// it is false. It runs only when the value changes, so the field initializer has to set
        /// the starting rotation.
        /// </summary>
        public static readonly BindableProperty ShowHoursProperty = BindableProperty.Create(nameof(ShowHours), typeof(bool), typeof(TodaysHoursStatusGrid), false,
            propertyChanged: (bindable, oldValue, newValue) => ((TodaysHoursStatusGrid)bindable).chevron.Rotation = (bool)newValue ? 270 : 90);

        /// <summary>
        /// The starting rotation of 90 matches the false default of ShowHours, because no change
        /// callback fires for a default value.
        /// </summary>
        private readonly ChevronImage chevron = new ChevronImage(LayoutOptions.End) { Rotation = 90 };

        public TodaysHoursStatusGrid()
        {
            // The column widths are Auto, Star and Auto: the status and the chevron take only the
            // width they need, and the hours label fills the space between them.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var status = new Label { FontAttributes = FontAttributes.Bold };
            status.SetBinding(Label.TextProperty, new Binding(nameof(StatusText), source: this));
            var hours = new Label();
            hours.SetBinding(Label.TextProperty, new Binding(nameof(HoursText), source: this));
            // Only the hours label is hidden; the status and chevron stay, and the star column
            // stays empty.
            hours.SetBinding(IsVisibleProperty, new Binding(nameof(HoursVisible), source: this));
            Children.Add(status, 0, 0);
            Children.Add(hours, 1, 0);
            Children.Add(chevron, 2, 0);
        }

        public string StatusText
        {
            get => (string)GetValue(StatusTextProperty);
            set => SetValue(StatusTextProperty, value);
        }

        public string HoursText
        {
            get => (string)GetValue(HoursTextProperty);
            set => SetValue(HoursTextProperty, value);
        }

        public bool HoursVisible
        {
            get => (bool)GetValue(HoursVisibleProperty);
            set => SetValue(HoursVisibleProperty, value);
        }

        public bool ShowHours
        {
            get => (bool)GetValue(ShowHoursProperty);
            set => SetValue(ShowHoursProperty, value);
        }
    }
}
