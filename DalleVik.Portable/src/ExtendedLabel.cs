/*
 * Extends the label with a bindable underline flag and bindable line spacing, plus a plain maximum
 * row count that a constructor can set. The paint-type constructor maps the Bold option onto the
 * built-in font attributes instead of adding a property of its own.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class ExtendedLabel: Label
    {
        public ExtendedLabel():base()
        {

        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, because C# prefers a
        /// candidate that needs no omitted optional arguments, so this one runs only when a row
        /// count is passed.
        /// </summary>
        public ExtendedLabel(int maxRows = -1)
        {
            MaximumRowCount = maxRows;
        }

        public ExtendedLabel(Extensions.PaintTypeEnum paintType)
        {
            // Any paint type other than Bold leaves the font attributes at their defaults.
            if (paintType == Extensions.PaintTypeEnum.Bold)
                FontAttributes = FontAttributes.Bold;
        }

        public static readonly BindableProperty IsUnderlineProperty =
                                    BindableProperty.Create(propertyName: "IsUnderline",
                                    returnType: typeof(bool),
                                    declaringType: typeof(ExtendedLabel),
                                    defaultValue: false);

        public bool IsUnderline
        {
            get => (bool)GetValue(IsUnderlineProperty);
            set
            {
                if (IsUnderline == value)
                {
                    return;
                }
                SetValue(IsUnderlineProperty, value);
                OnPropertyChanged(nameof(IsUnderline));
            }
        }

        /// <summary>
        /// The default is written as 0.0 so that it is a double and matches the declared return
        /// type.
        /// </summary>
        public static readonly BindableProperty LineSpacingProperty =
                              BindableProperty.Create(propertyName: nameof(LineSpacing),
                              returnType: typeof(double),
                              declaringType: typeof(ExtendedLabel),
                              defaultValue: 0.0);

        public double LineSpacing
        {
            get => (double)GetValue(LineSpacingProperty);
            set
            {
                if (LineSpacing == value)
                {
                    return;
                }
                SetValue(LineSpacingProperty, value);
                OnPropertyChanged(nameof(LineSpacing));
            }
        }

        /// <summary>
        /// An ordinary field rather than a bindable property, so it cannot be bound or styled, only
        /// set in code or through a constructor.
        /// </summary>
        int maximumRowCount = -1;

        public int MaximumRowCount
        {
            get => maximumRowCount;
            set
            {
                if (maximumRowCount == value)
                {
                    return;
                }
                maximumRowCount = value;
                OnPropertyChanged(nameof(MaximumRowCount));
            }
        }

    }
}
