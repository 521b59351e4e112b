/*
 * Builds a list row that adds, beside the title handled by ListRowViewBase, a small details label,
 * an optional lock icon and an optional chevron. Bindable property callbacks forward each new
 * value into the matching child control or into a plain backing field. The two icons bind their
 * IsVisible to those fields through PropertyChanged, using the row itself as binding context. The
 * child controls exist only after LayoutView has run, so the callbacks and the detail constructor
 * depend on it having run first. Disabling the row dims the details label.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    using Models;

    public class ListRowView : ListRowViewBase
    {
        #region Bindable Properties

        /// <summary>
        /// Changes reach the title label only through this callback, so a value set by a binding,
        /// which skips the Text setter, still updates the label. The callback runs only when the
        /// stored value actually changes.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                nameof(Text),
                typeof(string),
                typeof(ListRowView),
                null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var row = (ListRowView)bindable;
                    row.TitleLabel.Text = (string)newValue;
                });

        public static readonly BindableProperty DetailsTextProperty =
            BindableProperty.Create(
                nameof(DetailsText),
                typeof(string),
                typeof(ListRowView),
                null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var row = (ListRowView)bindable;
                    row.DetailsLabel.Text = (string)newValue;
                });

        /// <summary>
        /// Unlike Text, the lock state is not read back with GetValue. The callback copies the
        /// bound value into the DisplayLock field, and that field's PropertyChanged event is what
        /// the LockIcon binding listens to.
        /// </summary>
        public static readonly BindableProperty DisplayLockProperty =
            BindableProperty.Create(nameof(DisplayLock), typeof(bool), typeof(ListRowView), false, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var row = (ListRowView)bindable;
                row.DisplayLock = (bool)newValue;
            });
        /// <summary>
        /// The colour goes straight to DetailsLabel.TextColor, so this callback needs DetailsLabel
        /// to exist already.
        /// </summary>
        public static readonly BindableProperty DetailsTextColorProperty =
            BindableProperty.Create(
                nameof(DetailsTextColor),
                typeof(Color),
                typeof(ListRowView),
                null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var row = (ListRowView)bindable;
                    row.DetailsLabel.TextColor = (Color)newValue;
                });

        /// <summary>
        /// Defaults to true, matching the initial value of _displayChevron, so the chevron shows
        /// until something sets it to false.
        /// </summary>
        public static readonly BindableProperty DisplayChevronProperty = BindableProperty.Create(nameof(DisplayChevron), typeof(bool), typeof(ListRowView), true, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var row = (ListRowView)bindable;
            row.DisplayChevron = (bool)newValue;
        });

        #endregion

        #region Private Fields

        private bool _displayLock;
        private Label _detailsLabel;
        private ColorableImage _icon;
        private ColorableImage _lockIcon;
        private bool _displayChevron = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves to the string-title constructor with a null title, then to the three-argument
        /// one with a null detail and showDivider true.
        /// </summary>
        public ListRowView()
            : this(null)
        {
        }

        public ListRowView(bool showDivider)
            : this(null, null, showDivider)
        {
        }

        public ListRowView(string title)
            : this(title, null)
        {
        }

        public ListRowView(string title, bool isGrouped, bool shouldIndentDivider)
            : base(title, isGrouped, shouldIndentDivider)
        {
        }

        /// <summary>
        /// DetailsLabel is only assigned in LayoutView, so setting its text here needs that
        /// override to have run during base construction. A null detail leaves the label empty.
        /// </summary>
        public ListRowView(string title, string detail, bool showDivider = true)
            : base(title, showDivider)
        {
            DetailsLabel.Text = detail;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Backed by a field rather than DisplayLockProperty, so assigning this property directly
        /// does not change the bindable value. The PropertyChanged it raises drives LockIcon
        /// visibility.
        /// </summary>
        public bool DisplayLock
        {
            get
            {
                return _displayLock;
            }
            set
            {
                if (_displayLock == value)
                {
                    return;
                }

                _displayLock = value;
                OnPropertyChanged("DisplayLock");
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                // Ordinal comparison treats "a" and "A" as different, while two nulls count as
                // equal and cause no update.
                if (String.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
            }
        }

        public string DetailsText
        {
            get { return (string)GetValue(DetailsTextProperty); }
            set
            {
                if (String.Equals(DetailsText, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(DetailsTextProperty, value);
                OnPropertyChanged("DetailsText");
            }
        }

        public Color DetailsTextColor
        {
            get { return (Color)GetValue(DetailsTextColorProperty); }
            set
            {
                if (DetailsTextColor == value)
                {
                    return;
                }

                SetValue(DetailsTextColorProperty, value);
                OnPropertyChanged("DetailsTextColor");
            }
        }

        /// <summary>
        /// Replaced on every LayoutView call. The private setter keeps outside code from swapping
        /// the instance that the callbacks and SetIsEnabled write to.
        /// </summary>
        public Label DetailsLabel
        {
            get { return _detailsLabel; }
            private set
            {
                if (Equals(_detailsLabel, value))
                {
                    return;
                }

                _detailsLabel = value;
                OnPropertyChanged("DetailsLabel");
            }
        }

        public ColorableImage Icon
        {
            get { return _icon; }
            set
            {
                if (Equals(_icon, value))
                {
                    return;
                }

                _icon = value;
                OnPropertyChanged("Icon");
            }
        }

        public ColorableImage LockIcon
        {
            get { return _lockIcon; }
            set
            {
                if (Equals(_lockIcon, value))
                {
                    return;
                }

                _lockIcon = value;
                OnPropertyChanged("LockIcon");
            }
        }

        public bool DisplayChevron
        {
            get
            {
                return _displayChevron;
            }
            set
            {
                if (_displayChevron == value)
                {
                    return;
                }

                _displayChevron = value;
                OnPropertyChanged("DisplayChevron");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the base layout first, then builds the right-hand controls and hands them to
        /// SetContent.
        /// </summary>
        protected override void LayoutView()
        {
            base.LayoutView();

            DetailsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = FontHelper.Small,
                Opacity = 0.6,
            };

            // IsVisible is seeded from the current field so the icon starts in the right state
            // before the binding below attaches. BindingContext = this points the binding path at
            // this row's own DisplayLock.
            LockIcon = new ColorableImage
            {
                HorizontalOptions = LayoutOptions.End,
                ColorableImageSource = new ColorableImageSource("IconLocked.png"),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 24,
                WidthRequest = 24,
                IsVisible = DisplayLock,
                BindingContext = this,
            };

            LockIcon.SetBinding(VisualElement.IsVisibleProperty, nameof(DisplayLock));

            // Follows the same pattern as the lock icon, with a narrower 10 by 16 chevron image
            // that tracks DisplayChevron.
            Icon = new ColorableImage
            {
                HorizontalOptions = LayoutOptions.End,
                ColorableImageSource = new ColorableImageSource("DalleVik.Portable.Resources.Chevron.png"),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 16,
                WidthRequest = 10,
                IsVisible = DisplayChevron,
                BindingContext = this,
            };

            Icon.SetBinding(VisualElement.IsVisibleProperty, nameof(DisplayChevron));

            // EndAndExpand lets the stack take the leftover width and pack its children at the
            // right edge. They appear in the order details, lock, chevron, 10 units apart and 10
            // units in from the row's right side.
            var containerView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 10,
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children =
                {
                    DetailsLabel,
                    LockIcon,
                    Icon,
                },
            };

            SetContent(containerView);
        }

        /// <summary>
        /// Opacity starts at 0.6 in LayoutView, but once this runs the enabled value is 1 and the
        /// disabled value is 0.4. For example, disabling and then re-enabling the row leaves the
        /// label at 1, not 0.6.
        /// </summary>
        protected override void SetIsEnabled(bool isEnabled)
        {
            base.SetIsEnabled(isEnabled);

            if (isEnabled)
            {
                DetailsLabel.Opacity = 1;
            }
            else
            {
                DetailsLabel.Opacity = 0.4;
            }
        }

        #endregion
    }
}
