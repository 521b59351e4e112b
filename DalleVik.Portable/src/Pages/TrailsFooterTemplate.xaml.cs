/*
 * A Xamarin.Forms Grid that exposes a bindable TrailTappedCommand, so a binding can supply an
 * ICommand to this view.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public partial class TrailsFooterTemplate : global::Xamarin.Forms.Grid
	{
        
        /// <summary>
        /// Defaults to null and binds one-way, from the binding source into this view.
        /// </summary>
        public static readonly BindableProperty TrailTappedCommandProperty = BindableProperty.Create("TrailTappedCommand", typeof(System.Windows.Input.ICommand), typeof(TrailsFooterTemplate), null, BindingMode.OneWay, null, null, null, null, null);
        
        public global::System.Windows.Input.ICommand TrailTappedCommand {
            get {
                return ((global::System.Windows.Input.ICommand)(base.GetValue(TrailTappedCommandProperty)));
            }
            set {
                // An assignment equal to the current command returns early, so no PropertyChanged
                // is raised.
                if (object.Equals(this.TrailTappedCommand, value)) {
                    return;
                }
                base.SetValue(TrailTappedCommandProperty, value);
                base.OnPropertyChanged("TrailTappedCommand");
            }
        }

        public TrailsFooterTemplate ()
		{
			// Builds the children declared in the companion XAML.
			InitializeComponent ();
		}
	}
}
