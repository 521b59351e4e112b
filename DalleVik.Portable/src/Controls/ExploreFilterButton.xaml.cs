/*
 * Rounded filter button whose frame's corner radius follows half its height. On tap it runs the
 * bindable Command with its binding context, then flashes the frame from white to light gray and
 * sets it back to white.
 */
using System;
using System.Windows.Input;
using Sharpnado.Presentation.Forms.Helpers;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
	public partial class ExploreFilterButton : ContentView
	{
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ExploreFilterButton), null, BindingMode.OneWay);
        
        public ExploreFilterButton ()
		{
			InitializeComponent ();

            // The binding source is the frame itself, so its HeightRequest of 40 gives a radius of
            // 20, a pill shape.
            this.BorderFrame.SetBinding(Frame.CornerRadiusProperty, new Binding(nameof(HeightRequest), converter: new SourceToTargetTypeConverter<double, double>(h => h / 2d), source: this.BorderFrame));
		}
        
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                // Setting the same command again returns early, so no property change is raised.
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Command?.Execute(BindingContext);
            
            // The command has already run, so the flash does not delay it.
            await this.BorderFrame.ColorTo(Color.White, Color.LightGray, c => BorderFrame.BackgroundColor = c, 250);

            BorderFrame.BackgroundColor = Color.White;
        }
    }
}
