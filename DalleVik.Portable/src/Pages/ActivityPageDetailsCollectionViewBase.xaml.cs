/*
 * Code-behind for a compiled XAML view that exposes a sequence of child item view models and a
 * command for tapping a child, so bindings can supply them. Both setters return early on an equal
 * value, and otherwise store it with SetValue and raise a change notification.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityPageDetailsCollectionViewBase : ActivityPageDetailsViewBase
    {
        public ActivityPageDetailsCollectionViewBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No default value is passed, so ItemChildren stays null until it is bound or set.
        /// </summary>
        public static readonly BindableProperty ItemChildrenProperty = BindableProperty.Create(nameof(ItemChildren), typeof(IEnumerable<CollectionItemViewModel>), typeof(ActivityPageDetailsCollectionViewBase));
        public IEnumerable<CollectionItemViewModel> ItemChildren
        {
            get { return (IEnumerable<CollectionItemViewModel>)GetValue(ItemChildrenProperty); }
            set
            {
                // Equals compares references unless the sequence type overrides it, so reassigning
                // the same instance does nothing.
                if (Equals(ItemChildren, value))
                {
                    return;
                }

                SetValue(ItemChildrenProperty, value);
                // Without an argument, the caller's member name, ItemChildren, is used as the
                // property name.
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ChildItemTappedCommandProperty = BindableProperty.Create(nameof(ChildItemTappedCommand), typeof(ICommand), typeof(ActivityPageDetailsCollectionViewBase));
        public ICommand ChildItemTappedCommand
        {
            get { return (ICommand)GetValue(ChildItemTappedCommandProperty); }
            set
            {
                if (Equals(ChildItemTappedCommand, value))
                {
                    return;
                }

                SetValue(ChildItemTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
