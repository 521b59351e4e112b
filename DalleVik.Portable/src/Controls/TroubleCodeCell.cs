/*
 * A list cell with a title and a grey details line. All four bindable properties share one Refresh
 * callback that rewrites both labels from the current values, so the order in which bindings set
 * them does not matter.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// One stored fault code: its message, whether it is active, and its first and last occurrence.
    /// </summary>
    public class TroubleCodeCell : ViewCell
    {
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create(nameof(TitleText), typeof(string), typeof(TroubleCodeCell), null, propertyChanged: Refresh);
        public static readonly BindableProperty ActiveProperty = BindableProperty.Create(nameof(Active), typeof(bool), typeof(TroubleCodeCell), false, propertyChanged: Refresh);
        public static readonly BindableProperty DateFirstProperty = BindableProperty.Create(nameof(DateFirst), typeof(DateTime?), typeof(TroubleCodeCell), null, propertyChanged: Refresh);
        public static readonly BindableProperty DateLastProperty = BindableProperty.Create(nameof(DateLast), typeof(DateTime?), typeof(TroubleCodeCell), null, propertyChanged: Refresh);

        readonly Label title = new Label { FontSize = FontHelper.Medium };
        readonly Label details = new Label { FontSize = FontHelper.Small, TextColor = ColorPalette.SemiTransparentBlack50 };

        public TroubleCodeCell()
        {
            View = new StackLayout { Padding = new Thickness(15, 5), Children = { title, details } };
        }

        public string TitleText { get => (string)GetValue(TitleTextProperty); set => SetValue(TitleTextProperty, value); }
        public bool Active { get => (bool)GetValue(ActiveProperty); set => SetValue(ActiveProperty, value); }
        public DateTime? DateFirst { get => (DateTime?)GetValue(DateFirstProperty); set => SetValue(DateFirstProperty, value); }
        public DateTime? DateLast { get => (DateTime?)GetValue(DateLastProperty); set => SetValue(DateLastProperty, value); }

        /// <summary>
        /// Runs only when a property changes. A cell whose values all stay at their defaults never
        /// refreshes and keeps empty labels.
        /// </summary>
        static void Refresh(BindableObject bindable, object oldValue, object newValue)
        {
            var cell = (TroubleCodeCell)bindable;
            cell.title.Text = cell.TitleText;
            // {...:d} uses the current culture's short date pattern. A null date formats as empty,
            // so a missing last date gives "Last: " with nothing after it.
            cell.details.Text = $"{(cell.Active ? "Active" : "Inactive")}  First: {cell.DateFirst:d}  Last: {cell.DateLast:d}";
        }
    }
}
