/*
 * Wraps a view in a rounded frame and, on platforms other than iOS, draws fake shadows around it.
 * Setting FrameContent rebuilds Content. On iOS, Content is a nested, clipped CustomFrame that
 * holds the view. Elsewhere, Content is a 3x3 grid: the centre cell holds that nested frame and
 * the border cells hold fading gradients. Each rebuild also paints the supplied view white.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class CustomFrame : Frame
    {
        /// <summary>
        /// Width in units of the left and right shadow columns, and the WidthRequest of every
        /// gradient.
        /// </summary>
        public const int ShadowSize = 2;
        View frameContent;

        public CustomFrame()
        {
            Padding = 0;
            CornerRadius = 2;
        }

        public View FrameContent
        {
            get => frameContent;
            set
            {
                // Returning early on an unchanged value avoids rebuilding the whole wrapper and
                // raising the change notification again.
                if (Equals(frameContent, value))
                    return;

                frameContent = value;

                OnPropertyChanged(nameof(FrameContent));

                // The rebuild runs after the field is assigned because the builders read
                // FrameContent.
                AddFrameContentByPlatform();
            }
        }

        private void AddFrameContentByPlatform()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Content = CreateContentWithRoundedCorners();
            }
            else
            {
                Content = CreateAndroidContent();
            }
        }

        private Grid AddShadowsToGrid(Grid grid)
        {
            //Shadows
            var bottomShadow = CreateShadowGradient(GradientDirection.BottomToTop);
            // Shifts the gradient placed in row 0 one unit down, toward the content.
            bottomShadow.TranslationY = 1;

            var topShadow = CreateShadowGradient(GradientDirection.TopToBottom);
            var rightShadow = CreateShadowGradient(GradientDirection.RightToLeft);
            var leftShadow = CreateShadowGradient(GradientDirection.LeftToRight);

            // Children.Add takes the column before the row. So this gradient sits in the middle
            // cell of the top row, topShadow in the bottom row, rightShadow in the left column and
            // leftShadow in the right column.
            grid.Children.Add(bottomShadow, 1, 0);
            grid.Children.Add(topShadow, 1, 2);
            grid.Children.Add(rightShadow, 0, 1);
            grid.Children.Add(leftShadow, 2, 1);
            return grid;
        }

        private Grid CreateAndroidContent()
        {
            var grid = CreateEmptyGrid();
            grid = AddShadowsToGrid(grid);

            var contentWithCorners = CreateContentWithRoundedCorners();
            grid.Children.Add(contentWithCorners, 1, 1);

            return grid;
        }

        private Grid CreateEmptyGrid()
        {
            var grid = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The columns are 2 | star | 2 and the rows are 3 | star | 3; the star cell at (1,1)
            // receives the content and the fixed cells receive the shadows.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(ShadowSize, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(ShadowSize, GridUnitType.Absolute) });

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Absolute) });
            return grid;
        }

        private CustomFrame CreateContentWithRoundedCorners()
        {
            // This changes the caller's view itself, not a copy.
            FrameContent.BackgroundColor = ColorPalette.White;
            // Content is assigned rather than FrameContent, so the nested frame does not build a
            // wrapper of its own. CornerRadius is copied from the outer frame and overrides the 2
            // set by the constructor.
            return new CustomFrame()
            {
                CornerRadius = CornerRadius,
                Padding = 0,
                Margin = 0,
                HasShadow = false,
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Content = FrameContent
            };
        }

        private Gradient CreateShadowGradient(GradientDirection direction)
        {
            return new Gradient(direction)
            {
                StartColor = ColorPalette.SemiTransparentBlack05,
                EndColor = ColorPalette.SemiTransparentBlack0,
                WidthRequest = ShadowSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
        }
    }
}
