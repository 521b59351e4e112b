/*
 * Base class for tab pages that adds a visibility flag, so bindings or subclasses can react when a
 * tab is shown or hidden.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public class TabPageBase : PageBase
    {
        private bool _isTabVisible;

        public TabPageBase()
        {
        }

        public TabPageBase(PageModelBase pageModel) 
            : base(pageModel)
        {
        }

        public virtual bool IsTabVisible
        {
            set
            {
                // Skipping unchanged values keeps repeated assignments from raising redundant
                // notifications.
                if (_isTabVisible == value)
                    return;

                _isTabVisible = value;
                // With no argument, the caller's name, IsTabVisible, is reported.
                OnPropertyChanged();
            }
            get
            {
                return _isTabVisible;
            }
        }
    }
}
