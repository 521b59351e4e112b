/*
 * A feedback category option whose selection state drives Feedback.FeedbackCategory. Its type is
 * fixed by the constructor, because the setter is private. Both properties skip equal values;
 * otherwise they set IsChanged and raise a change notification, so selection toggles in the UI are
 * observable.
 */
namespace DalleVik.Portable.Models
{
    public class FeedbackCategory : ModelBase
    {
        private FeedbackCategoryType _feedbackCategoryType;
        private bool _isSelected;

        public FeedbackCategory(FeedbackCategoryType type)
        {
            this.Type = type;
        }

        public FeedbackCategoryType Type
        {
            get
            {
                return _feedbackCategoryType;
            }

            private set
            {
                if (_feedbackCategoryType == value)
                {
                    return;
                }

                _feedbackCategoryType = value;
                IsChanged = true;
                OnPropertyChanged(PropertyName.Type);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                IsChanged = true;
                OnPropertyChanged(PropertyName.IsSelected);
            }
        }
    }
}
