/*
 * Sets up the base app button with bold, untransformed text at the helper's button size and a
 * platform tweak effect. Its border color is bound to IsEnabled, and Elevation is a bindable int
 * that defaults to 1.
 */
using DalleVik.Portable.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Buttons
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ButtonPrimary : Button
	{
		public static BindableProperty ElevationProperty = BindableProperty.Create("Elevation", typeof(int), typeof(ButtonPrimary), 1);

        public const double DefaultHeight = 44;

		public ButtonPrimary()
		{
			InitializeComponent();

			FontSize = FontHelper.ButtonText;
            TextTransform = TextTransform.None;
			FontAttributes = FontAttributes.Bold;
			FontFamily = CustomFontFamily.None;

			Effects.Add(new ButtonUITweaksEffect());
			// Binding to its own IsEnabled keeps the border in step: enabled shows the primary app
			// color, and disabled shows the disabled-button color.
			SetBinding(BorderColorProperty, new Binding(nameof(IsEnabled), BindingMode.Default, new SourceToTargetTypeConverter<bool, Color>(enabled => enabled ? ColorPalette.PrimaryAppColor : ColorPalette.ButtonDisabled), source: this));
		}

		public int Elevation
		{
			get
			{
				return (int)GetValue(ElevationProperty);
			}
			set
			{
				// Only this property setter skips equal values; calling SetValue directly bypasses
				// the check.
				if (Elevation == value)
					return;

				SetValue(ElevationProperty, value);
				OnPropertyChanged(nameof(Elevation));
			}
		}
	}
}
