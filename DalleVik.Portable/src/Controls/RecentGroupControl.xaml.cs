/*
 * Shows a titled group of recent items. The bindable properties Title and ItemsSource each pass
 * their new value to a named element of the XAML layout. Updates run in the propertyChanged
 * callbacks, so values set by a binding, which calls SetValue directly and skips the CLR setter,
 * still reach the layout.
 */
using System;

using Xamarin.Forms;

using DalleVik.Portable.Controls.Common;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;

namespace DalleVik.Portable.Controls
{
    public partial class RecentGroupControl : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title),
        typeof(string),
        typeof(RecentGroupControl),
        default(string),
        BindingMode.OneWay,
        propertyChanged: (bindable, oldValue, newValue) =>
            {
                // The callback is static, so the control instance is recovered from bindable
                // before its label is updated.
                var control = (RecentGroupControl) bindable;
                control.UpdateTitle();
            });
        
        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set
            {
                // The ordinal comparison returns early for an identical string, including null to
                // null, so no change notification is raised.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                    return;
            
                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
        typeof(RecentGroupSection),
        typeof(JoinedGroupsControl),
        default(RecentGroupSection),
        BindingMode.OneWay,
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = (RecentGroupControl) bindable;
            control.UpdateItemsSource();
        });
        
        public RecentGroupSection ItemsSource
        {
            get => (RecentGroupSection) GetValue(ItemsSourceProperty);
            set
            {
                // Static object.Equals accepts null on either side, and it compares by reference
                // unless RecentGroupSection overrides Equals.
                if (Equals(ItemsSource, value))
                    return;
            
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }
        
        public RecentGroupControl()
        {
            // This must run before any property callback, because the callbacks write to
            // TitleLabel and ControlTemplateLayout.
            InitializeComponent();
        }

        private void UpdateTitle()
        {
            TitleLabel.Text = Title;
        }

        private void UpdateItemsSource()
        {
            ControlTemplateLayout.ItemsSource = ItemsSource;
        }
    }
}
