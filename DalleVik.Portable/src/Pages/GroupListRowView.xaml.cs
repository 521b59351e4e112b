/*
 * Lays out a list row as a Grid built from compiled XAML, with a bool bindable property that
 * controls separator visibility, defaulting to true and bound one-way.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalleVik.Portable.PageModels;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Behaviors;


namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupListRowView : Grid
    {
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(
            nameof(SeparatorVisibility),
            typeof(bool),
            typeof(GroupListRowView),
            true,
            defaultBindingMode: BindingMode.OneWay);

        public bool SeparatorVisibility
        {
            get => (bool)GetValue(SeparatorVisibilityProperty);

            set
            {
                // Returning early on an equal value skips the store and the extra change
                // notification.
                if (SeparatorVisibility == value)
                    return;

                SetValue(SeparatorVisibilityProperty, value);
                // Raises PropertyChanged under the caller's name, SeparatorVisibility.
                OnPropertyChanged();
            }
        }

        public GroupListRowView()
        {
            // Builds the XAML-defined children.
            InitializeComponent();
        }
    }
}
