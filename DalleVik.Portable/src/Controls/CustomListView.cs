/*
 * A ListView that runs a bindable command with the tapped item and then clears the selection.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class CustomListView : ListView
    {
        public static BindableProperty ItemClickCommandProperty = BindableProperty.Create(nameof(ItemClickCommand), typeof(CommandEx), typeof(CustomListView), null, propertyChanged: null);

        public CustomListView()
        {
            ItemTapped += OnItemTapped;
        }

        public CommandEx ItemClickCommand
        {
            get => (CommandEx)GetValue(ItemClickCommandProperty);
            set
            {
                if (Equals(ItemClickCommand, value))
                    return;

                SetValue(ItemClickCommandProperty, value);

                OnPropertyChanged(nameof(ItemClickCommand));
            }
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with a null item, no command, or a CanExecute result of false does nothing and
            // leaves the selection as it is.
            if (e.Item != null && ItemClickCommand != null && ItemClickCommand.CanExecute(e))
            {
                ItemClickCommand.Execute(e.Item);
                // The selection is cleared only after the command has run.
                SelectedItem = null;
            }
        }
    }
}
