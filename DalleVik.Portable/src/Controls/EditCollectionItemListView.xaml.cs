/*
 * A list view that carries a bindable removal command and a read-only CanDelete flag derived from
 * it. Whenever the bindable value changes, by binding or through the wrapper property, the static
 * callback recomputes CanDelete.
 */
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCollectionItemListView : CustomListView
    {
        public static BindableProperty RemoveItemFromCollectionCommandProperty = BindableProperty.Create(
            propertyName: "RemoveItemFromCollectionCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(EditCollectionItemListView),
            defaultValue: default(ICommand),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (sender, oldValue, newValue) =>
            {
                var cv = sender as EditCollectionItemListView;
                
                // A null value fails the "is ICommand" test, so clearing the command sets
                // CanDelete back to false.
                cv.CanDelete = newValue is ICommand;
            });

        private bool canDelete;
        
        public EditCollectionItemListView()
        {
            InitializeComponent();
        }

        public ICommand RemoveItemFromCollectionCommand
        {
            get => (ICommand)GetValue(RemoveItemFromCollectionCommandProperty);
            set
            {
                // object.Equals also handles null on either side, so assigning the current command
                // again skips SetValue and the extra notification.
                if (Equals(RemoveItemFromCollectionCommand, value))
                    return;

                SetValue(RemoveItemFromCollectionCommandProperty, value);

                OnPropertyChanged(nameof(RemoveItemFromCollectionCommand));
            }
        }

        public bool CanDelete
        {
            get => canDelete;
            // Only the command's change callback sets this; the equality check raises
            // PropertyChanged only on a real change.
            private set
            {
                if(canDelete == value)
                    return;

                canDelete = value;

                OnPropertyChanged(nameof(CanDelete));
            }
        }
    }
}
