/*
 * Shows a title and a nearby-group section as a reusable Xamarin.Forms view. Each of its two
 * bindable properties has a change callback that copies the new value into a named child element
 * from the XAML, so both bindings and direct assignment refresh the view.
 */
using System;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NearbyGroupControl : ContentView
    {
        /// <summary>
        /// One-way binding, so the control only reads the bound title and never writes it back.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(NearbyGroupControl), default(string),
                BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                {
                    ((NearbyGroupControl) bindable).UpdateTitle();
                });

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(NearbyGroupSection), typeof(JoinedGroupsControl),
                default(NearbyGroupSection), BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                {
                    ((NearbyGroupControl) bindable).UpdateItemsSource();
                });

        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set
            {
                // Ordinal comparison means a value differing only in letter case still counts as a
                // change.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }

        public NearbyGroupSection ItemsSource
        {
            get => (NearbyGroupSection) GetValue(ItemsSourceProperty);
            set
            {
                // Assigning the same section instance again is skipped.
                if (Equals(ItemsSource, value))
                {
                    return;
                }

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public NearbyGroupControl()
        {
            // Creates TitleLabel and ControlTemplateLayout, which the update methods below depend
            // on.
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
