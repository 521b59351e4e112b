/*
 * A bold, black, tail-truncated header label whose Margin is built from four separately settable
 * sides. Each side setter rebuilds Margin whenever its value changes.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class HeaderLabel : Label
    {
		const int LabelPadding = 15;

        double bottomMargin;
        double leftMargin;
        double rightMargin;
        double topMargin;

        /// <summary>
        /// By default top is 15 and bottom 5, with sides of 15 only when shouldAddSidePadding is
        /// true; a null fontSize falls back to FontHelper.Medium.
        /// </summary>
        public HeaderLabel(bool shouldAddSidePadding = false, double? fontSize = null)
        {
            bottomMargin = 5;
            topMargin = 15;

            if (fontSize != null)
            {
                FontSize = fontSize.GetValueOrDefault();
            }
            else
            {
                FontSize = FontHelper.Medium;
            }

            FontAttributes = FontAttributes.Bold;
            TextColor = Color.Black;
            LineBreakMode = LineBreakMode.TailTruncation;
            LeftMargin = shouldAddSidePadding ? LabelPadding : 0;
            RightMargin = shouldAddSidePadding ? LabelPadding : 0;

            // Needed even with zero sides: LeftMargin = 0 matches the field's default, so the
            // setter returns early, and without this call Margin would never become (0, 15, 0, 5).
            UpdateMargin();
        }

		/// <summary>
		/// A header with no side padding, sized to body text.
		/// </summary>
		public static HeaderLabel CreateWithBodyTextFontSize()
		{
			return new HeaderLabel(false, FontHelper.BodyText);
		}

        public double BottomMargin
        {
            get => bottomMargin;

            set
            {
                // Assigning the same value skips both PropertyChanged and the Margin rebuild.
                if (bottomMargin == value)
                {
                    return;
                }

                bottomMargin = value;
                OnPropertyChanged();

                UpdateMargin();
            }
        }

        public double LeftMargin
        {
            get => leftMargin;

            set
            {
                if (leftMargin == value)
                {
                    return;
                }

                leftMargin = value;
                OnPropertyChanged();

                UpdateMargin();
            }
        }

        public double RightMargin
        {
            get => rightMargin;

            set
            {
                if (rightMargin == value)
                {
                    return;
                }

                rightMargin = value;
                OnPropertyChanged();

                UpdateMargin();
            }
        }

        public double TopMargin
        {
            get => topMargin;

            set
            {
                if (topMargin == value)
                {
                    return;
                }

                topMargin = value;
                OnPropertyChanged();

                UpdateMargin();
            }
        }

        void UpdateMargin()
        {
            // Thickness takes left, top, right, bottom in that order.
            Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin);
        }
    }
}
