/*
 * Code-behind for a XAML view that shows a title, a subtext and a JoinedGroupSection. Each of the
 * three bindable properties has a change callback. That callback copies the new value onto an
 * element declared in the XAML: TitleLabel, SubtextLabel or ControlTemplateLayout. Both a binding
 * and a direct assignment go through SetValue, so either one reaches those elements.
 */
using DalleVik.Portable.Controls.Common;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JoinedGroupsControl : ContentView
    {
        /// <summary>
        /// The callback fires only when the stored value actually changes. Until Title is set, the
        /// label keeps whatever text the XAML gives it.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(JoinedGroupsControl), default(string), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = (JoinedGroupsControl)bindable;
            control.UpdateTitle();
        });

        public static readonly BindableProperty SubtextProperty = BindableProperty.Create(nameof(Subtext), typeof(string), typeof(JoinedGroupsControl), default(string), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = (JoinedGroupsControl)bindable;
            control.UpdateSubtext();
        });

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(JoinedGroupSection), typeof(JoinedGroupsControl), default(JoinedGroupSection), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = (JoinedGroupsControl)bindable;
            control.UpdateItemsSource();
        });

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                // Equal strings, or two nulls, return early and skip SetValue and its change
                // callback.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Subtext
        {
            get => (string)GetValue(SubtextProperty);
            set
            {
                if (string.Equals(Subtext, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(SubtextProperty, value);
                OnPropertyChanged(nameof(Subtext));
            }
        }

        public JoinedGroupSection ItemsSource
        {
            get => (JoinedGroupSection)GetValue(ItemsSourceProperty);
            set
            {
                // Uses object.Equals, so two nulls count as equal; otherwise equality is whatever
                // JoinedGroupSection defines.
                if (Equals(ItemsSource, value))
                {
                    return;
                }
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        public JoinedGroupsControl()
        {
            // This call assigns TitleLabel, SubtextLabel and ControlTemplateLayout, which the
            // Update methods read. No property may change before it returns.
            InitializeComponent();
        }

        private void UpdateTitle()
        {
            TitleLabel.Text = Title;
        }

        private void UpdateSubtext()
        {
            SubtextLabel.Text = Subtext;
        }

        private void UpdateItemsSource()
        {
            // The layout receives the same JoinedGroupSection instance that this control holds.
            ControlTemplateLayout.ItemsSource = ItemsSource;
        }
    }
}
