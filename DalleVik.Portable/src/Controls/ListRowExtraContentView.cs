/*
 * A list row that extends ListRowView with an extra word-wrapping label, appended to the title
 * stack and filled from the last constructor argument; the shorter constructors pass null for it.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class ListRowExtraContentView : ListRowView
    {
        /// <summary>
        /// Backing field, assigned only in LayoutView through the private setter.
        /// </summary>
        private Label extraContentLabel;

        public Label ExtraContentLabel
        {
            get => extraContentLabel;
            private set
            {
                if (Equals(extraContentLabel, value))
                {
                    return;
                }
                extraContentLabel = value;
                OnPropertyChanged();
            }
        }

        public ListRowExtraContentView() : this(null, null, null)
        { }

        public ListRowExtraContentView(string title) : this(title, null, null)
        { }

        public ListRowExtraContentView(string title, string detail) : this(title, detail, null)
        { }

        public ListRowExtraContentView(string title, string detail, string extraContent) : base(title, detail, true)
        {
            // ExtraContentLabel is created only in LayoutView, so that method must already have
            // run inside the base constructor, or this line throws.
            ExtraContentLabel.Text = extraContent;
        }

        protected override void LayoutView()
        {
            // The base layout runs first so that TitleStack exists before the label is appended to
            // it.
            base.LayoutView();

            ExtraContentLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = FontHelper.Small,
                Margin = new Thickness(10, 0, 0, 0)
            };
            TitleStack.Children.Add(ExtraContentLabel);
        }
    }
}
