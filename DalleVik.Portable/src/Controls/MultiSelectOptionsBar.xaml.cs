/*
 * A grid bar whose two buttons run the add-to-collection and delete commands of whatever object is
 * set as its binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelectOptionsBar : Grid
    {
        public MultiSelectOptionsBar()
        {
            InitializeComponent();

            // The binding source is this bar and the path starts at its BindingContext, so both
            // buttons pick up the new commands whenever that context changes.
            AddToCollectionButton.SetBinding(BorderlessLabelIconButton.TappedCommandProperty,
                new Binding("BindingContext.AddItemsToCollectionCommand", source: this));
            DeleteButton.SetBinding(BorderlessLabelIconButton.TappedCommandProperty,
                new Binding("BindingContext.DeleteItemsCommand", source: this));
        }
    }
}
