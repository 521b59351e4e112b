using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// A custom view used to allow the user to rate his recent drive
    /// </summary>
    public class RidingConditionsRatingView : StackLayout
    {
        #region Fields

        /// <summary>
        /// The logical view of the field where the user can enter his comments
        /// </summary>
        private ExtendedEditor commentBox;

        /// <summary>
        /// The <see cref="SegmentControl"/> used to select a pre-defined rating
        /// </summary>
        private SegmentControl segmentControl;

        #endregion


        #region Events

        /// <summary>
        /// Occurs when <see cref="Rating"/> changes
        /// </summary>
        public event EventHandler<int?> RatingChanged;

        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets the selected rating
        /// </summary>
        public int? Rating
        {
            get => (int?)GetValue(RatingProperty);
            set
            {
                if (Equals(Rating, value))
                    return;

                // The event is raised before the value is stored: handlers get the new rating as
                // the argument, while Rating still returns the old one.
                if (Rating != value && RatingChanged != null)
                    RatingChanged(this, value);

                SetValue(RatingProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the comment entered by the user
        /// </summary>
        public string Comment
        {
            get => (string)GetValue(CommentProperty);
            set
            {
                // Ordinal comparison, so two null comments also count as equal.
                if (string.Equals(Comment, value, StringComparison.Ordinal))
                    return;

                SetValue(CommentProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A bindable property used for <see cref="Rating"/>
        /// </summary>
        public static BindableProperty RatingProperty { get => ratingProperty; }

        /// <summary>
        /// A bindable property used for <see cref="Comment"/>
        /// </summary>
        public static BindableProperty CommentProperty { get => commentProperty; }

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RidingConditionsRatingView"/> class.
        /// </summary>
        public RidingConditionsRatingView()
        {
            Spacing = 15;
            BackgroundColor = ColorPalette.LightBackground;

            segmentControl = new SegmentControl(false, 40)
            {
                SegmentsList = new List<string>()
                {
                    StringResources.RidingConditionsPopupRatingButtonGood,
                    StringResources.RidingConditionsPopupRatingButtonOkay,
                    StringResources.RidingConditionsPopupRatingButtonPoor
                },
                IconsList = new List<string>() { "IconGoodCondition.png", "IconOkayCondition.png", "IconPoorCondition.png" },
                SelectedSegment = -1
            };

            segmentControl.SelectedSegmentChanged += (sender, e) =>
            {
                switch (e)
                {
                    case 0:
                        Rating = 100;
                        break;
                    case 1:
                        Rating = 50;
                        break;
                    case 2:
                        Rating = 0;
                        break;
                    // Any index outside 0 to 2, including the initial -1, clears the rating.
                    default:
                        Rating = null;
                        break;
                }
            };

            commentBox = new ExtendedEditor()
            {
                HeightRequest = 80,
                BackgroundColor = ColorPalette.White,

                BorderColor = ColorPalette.PrimaryAppColor,
                BorderWidth = 1,
                CornerRadius = 5,
                Placeholder = StringResources.RidingConditionsPopupCommentBoxPlaceholder,
                MaxLength = 500,
            };

            // The editor binds to this view instead of inheriting the page's context, so its text
            // maps directly to Comment.
            commentBox.BindingContext = this;
            commentBox.SetBinding(Editor.TextProperty, nameof(Comment));

            Children.Add(segmentControl);
            Children.Add(commentBox);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Forces the text box to lose focus so the keyboard gets hidden
        /// </summary>
        public void UnfocusCommentBox() => commentBox.Unfocus();

        #endregion


        #region Property callbacks

        /// <summary>
        /// A <see cref="BindableProperty"/> used for the property <see cref="Rating"/>
        /// </summary>
        static BindableProperty ratingProperty = BindableProperty.Create(nameof(Rating), typeof(int?), typeof(RidingConditionsRatingView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var view = (RidingConditionsRatingView)bindable;
            // The value is already stored here, so the setter returns at its equality check. A
            // change made through SetValue or a binding therefore never raises RatingChanged; only
            // the setter does.
            view.Rating = (int?)newValue;

            // A null rating leaves the current segment selection as it is.
            if (view.segmentControl != null && view.Rating != null)
            {
                var value = view.Rating.Value;

                // X > 66 = Good, 33 <= X <= 66 = Okay, X < 33 = Bad
                int valueToCheck = value > 66 ? 0 : (value < 33 ? 2 : 1);

                // The segment is assigned only when it differs, so a matching selection is not set
                // again.
                if (valueToCheck != view.segmentControl.SelectedSegment)
                    view.segmentControl.SelectedSegment = valueToCheck;
            }
        });

        /// <summary>
        /// A <see cref="BindableProperty"/> used for the property <see cref="Comment"/>
        /// </summary>
        static BindableProperty commentProperty = BindableProperty.Create(nameof(Comment), typeof(string), typeof(RidingConditionsRatingView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var view = (RidingConditionsRatingView)bindable;
            // Same as Rating: the setter sees an equal value and returns without storing it again.
            view.Comment = (string)newValue;
        });

        #endregion
    }
}
