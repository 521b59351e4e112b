/*
 * Reconfigures an inherited two-label cell into a horizontal layout. The title and description
 * each get half the width, wrap by word and align to the top, and the description is
 * right-aligned.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// This special cell supports letting the labels wrap if the wrap
    /// circumstances present themselves.
    /// </summary>
    public class WrappableLabelLabelCell : LabelLabelCell
    {
        public WrappableLabelLabelCell()
        {
            this.CellOrientation = StackOrientation.Horizontal;

            this.View.Margin = new Thickness(0, 10);

            this.TitleLabel.LineBreakMode = LineBreakMode.WordWrap;
            this.TitleLabel.VerticalOptions = LayoutOptions.Start;

            this.DescriptionLabel.LineBreakMode = LineBreakMode.WordWrap;
            this.DescriptionLabel.VerticalOptions = LayoutOptions.Start;
            this.DescriptionLabel.HorizontalOptions = LayoutOptions.End;
            this.DescriptionLabel.HorizontalTextAlignment = TextAlignment.End;

            // The cast requires the base cell's View to be a Grid; otherwise grid is null and the
            // next line throws.
            var grid = this.View as Grid;

            // Two equal star columns split the width in half, so each wrapping label gets a fixed
            // share.
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            };
        }
    }
}
