/*
 * Code-behind for a XAML content view; its constructor only loads the markup through
 * InitializeComponent.
 */
using DalleVik.Portable.Converters;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class CommentButtonControl : ContentView
    {
        public CommentButtonControl()
        {
            InitializeComponent();
        }
    }
}
