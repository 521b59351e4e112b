/*
 * Extends the icon-and-labels cell with a download progress bar. Two bindable properties, Progress
 * and ProgressBarVisible, each have a change callback that writes the new value to a ProgressBar,
 * which starts hidden and lies across the top row of the inherited grid. Values can arrive through
 * bindings or through the CLR setters, and both routes end in the same callback.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class DownloadCell : IconLabelLabelIconCell
    {
        /// <summary>
        /// The default is 0. The callback calls the Progress setter, whose equality check returns
        /// at once because the stored value already equals newValue, so the write-back does not
        /// recurse.
        /// </summary>
        private static BindableProperty progressProperty = BindableProperty.Create<DownloadCell, double>(p => p.Progress, 0, BindingMode.OneWay, null,
                                    (bindable, oldValue, newValue) =>
                                    {
                                        ((DownloadCell)bindable).Progress = newValue;
                                        ((DownloadCell)bindable).progressBar.Progress = newValue;
                                    });


        /// <summary>
        /// This follows the same pattern as progress, starting false to match the bar's hidden
        /// initial state, and the callback toggles the bar's IsVisible.
        /// </summary>
        private static BindableProperty progressBarVisibleProperty = BindableProperty.Create<DownloadCell, bool>(p => p.ProgressBarVisible, false, BindingMode.OneWay, null,
                                             (bindable, oldValue, newValue) =>
                                             {
                                                 ((DownloadCell)bindable).ProgressBarVisible = newValue;
                                                 ((DownloadCell)bindable).progressBar.IsVisible = newValue;
                                             });


        private readonly ProgressBar progressBar;

        public DownloadCell(string imageLeftPath, string imageRightPath, bool showDetails)
            : base(imageLeftPath, imageRightPath, showDetails)
        {
            progressBar = new ProgressBar { IsVisible = false, HorizontalOptions = LayoutOptions.FillAndExpand };
            var stackLayout = new StackLayout
                                  {
                                      HorizontalOptions = LayoutOptions.FillAndExpand,
                                      VerticalOptions = LayoutOptions.End,
                                      Padding = new Thickness(0, 0, 0, Device.OnPlatform(0, -10, 0)),
                                      Spacing = 0
                                  };
            stackLayout.Children.Add(progressBar);
            RightDetails.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            RightDetails.FontFamily = CustomFontFamily.ItalicMedium;
            TitleLabel.LineBreakMode = LineBreakMode.TailTruncation;
            // The stack spans columns 0 and 1 of row 0, and VerticalOptions End puts the bar at
            // the bottom of that row.
            CellGrid.Children.Add(stackLayout, 0, 2, 0, 1);
        }

        public static BindableProperty ProgressProperty
        {
            get { return progressProperty; }
        }

        public static BindableProperty ProgressBarVisibleProperty
        {
            get { return progressBarVisibleProperty; }
        }

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set
            {
                // Returning on equal values is what stops the bindable callback's call back into
                // this setter from going round again.
                if (Progress == value)
                    return;
                SetValue(ProgressProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ProgressBarVisible
        {
            get { return (bool)GetValue(ProgressBarVisibleProperty); }
            set
            {
                if (ProgressBarVisible == value)
                    return;
                SetValue(ProgressBarVisibleProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
