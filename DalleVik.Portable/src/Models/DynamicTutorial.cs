/*
 * Holds one tutorial step as a bindable model: ordering keys, a category, title and content text,
 * position data (two proportionate coordinates, a control name and an arrow offset), and flags for
 * the buttons and arrow. Every setter follows the same pattern: it returns early when the value is
 * unchanged, stores the value, sets IsChanged from ModelBase, and then notifies the property name.
 * IsLeftButtonVisible has no backing field. It is computed from HasPrevious, HasNext and
 * IsLargeButtonVisible, so each of those three setters also notifies it before notifying itself.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class DynamicTutorial : ModelBase
    {
        private int id;
        private string category;
        private int pageModelOrder;
        private int order;
        private string title;
        private string content;
        private bool hasBeenViewed;
        private bool hasPrevious;
        private bool hasNext;
        private double proportionateXValue;
        private double proportionateYValue;
        private string controlName;
        private double arrowOffset;
        private bool isArrowVisible;
        private bool isLargeButtonVisible;
        private bool shouldSkipWhenNotAtBeginning;
        
        public DynamicTutorial()
        {
            // This assignment goes through the setter. The field starts false, so setting it to
            // true counts as a change, and a newly built instance already has IsChanged set to
            // true.
            IsArrowVisible = true;
        }

        public int Id
        {
            get => id;
            set
            {
                // Because of this guard, assigning the current value neither sets IsChanged nor
                // raises a notification. A binding that writes back an equal value therefore
                // leaves the model unmarked.
                if (id == value) return;
                id = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(Id));
            }
        }

        public string Category
        {
            get => category;
            set
            {
                // The comparison is ordinal and case-sensitive, so "Intro" to "intro" counts as a
                // change, while null to null does not.
                if (string.Equals(category, value, StringComparison.Ordinal)) return;
                category = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(Category));
            }
        }

        public int PageModelOrder
        {
            get => pageModelOrder;
            set
            {
                if (pageModelOrder == value) return;
                pageModelOrder = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(PageModelOrder));
            }
        }

        public int Order
        {
            get => order;
            set
            {
                if (order == value) return;
                order = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(Order));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(Title));
            }
        }

        public string Content
        {
            get => content;
            set
            {
                if (string.Equals(content, value, StringComparison.Ordinal)) return;
                content = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(Content));
            }
        }

        public bool HasBeenViewed
        {
            get => hasBeenViewed;
            set
            {
                if (hasBeenViewed == value) return;
                hasBeenViewed = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(HasBeenViewed));
            }
        }

        public bool HasPrevious
        {
            get => hasPrevious;
            set
            {
                if (hasPrevious == value) return;
                hasPrevious = value;
                IsChanged = true;
                // IsLeftButtonVisible reads this property, so views bound to it are told to read
                // it again as well.
                this.NotifyPropertyChanged(nameof(IsLeftButtonVisible));
                this.NotifyPropertyChanged(nameof(HasPrevious));
            }
        }

        public bool HasNext
        {
            get => hasNext;
            set
            {
                if (hasNext == value) return;
                hasNext = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(IsLeftButtonVisible));
                this.NotifyPropertyChanged(nameof(HasNext));
            }
        }

        public double ProportionateXValue
        {
            get => proportionateXValue;
            set
            {
                // The comparison is plain == on doubles. NaN never equals itself, so assigning NaN
                // twice in a row is treated as a change both times.
                if (proportionateXValue == value) return;
                proportionateXValue = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(ProportionateXValue));
            }
        }

        public double ProportionateYValue
        {
            get => proportionateYValue;
            set
            {
                if (proportionateYValue == value) return;
                proportionateYValue = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(ProportionateYValue));
            }
        }

        public string ControlName
        {
            get => controlName;
            set
            {
                if (string.Equals(controlName, value, StringComparison.Ordinal)) return;
                controlName = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(ControlName));
            }
        }

        public double ArrowOffset
        {
            get => arrowOffset;
            set
            {
                if (arrowOffset == value) return;
                arrowOffset = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(ArrowOffset));
            }
        }

        public bool IsArrowVisible
        {
            get => isArrowVisible;
            set
            {
                if (isArrowVisible == value) return;
                isArrowVisible = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(IsArrowVisible));
            }
        }

        /// <summary>
        /// Example: HasPrevious false, HasNext true and IsLargeButtonVisible false give true.
        /// Setting IsLargeButtonVisible to true makes it false, whatever the other two are.
        /// </summary>
        public bool IsLeftButtonVisible => (HasPrevious || HasNext) && !IsLargeButtonVisible;

        public bool IsLargeButtonVisible
        {
            get => isLargeButtonVisible;
            set
            {
                if (isLargeButtonVisible == value) return;
                isLargeButtonVisible = value;
                IsChanged = true;
                // The derived IsLeftButtonVisible is notified as well, because this flag can hide
                // it.
                this.NotifyPropertyChanged(nameof(IsLeftButtonVisible));
                this.NotifyPropertyChanged(nameof(IsLargeButtonVisible));
            }
        }

        public bool ShouldSkipWhenNotAtBeginning
        {
            get => shouldSkipWhenNotAtBeginning;
            set
            {
                if (shouldSkipWhenNotAtBeginning == value) return;
                shouldSkipWhenNotAtBeginning = value;
                IsChanged = true;
                this.NotifyPropertyChanged(nameof(ShouldSkipWhenNotAtBeginning));
            }
        }
    }
}
