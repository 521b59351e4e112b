/*
 * Draws a tappable grid tile with a small icon and nickname in a 60-wide left column, a centered
 * caption spanning the whole tile, and an optional faded background image. Nickname and icon are
 * bindable, and their change callbacks copy each new value straight into the child controls. A
 * single tap first runs a 250 ms highlight, which rebuilds the children over a colored box, and
 * only then executes ButtonTappedCommand with the button itself as the parameter.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class GridButton : Grid, IEnableLogger
	{
		/// <summary>
		/// Not raised for the default value; only an actual change writes to nicknameLabel.
		/// </summary>
		private static BindableProperty nicknameLabelTextProperty =
			BindableProperty.Create("NicknameLabelText", typeof(string), typeof(GridButton), string.Empty,
				BindingMode.OneWay,
				propertyChanged: (bindable, oldValue, newValue) => ((GridButton)bindable).nicknameLabel.Text = (string)newValue);

		/// <summary>
		/// The default source is a file image; the change callback assigns each new source to
		/// iconImage.
		/// </summary>
		private static BindableProperty iconImageSourceProperty =
			BindableProperty.Create("IconImageName", typeof(ImageSource), typeof(GridButton),
				ImageSource.FromFile("IconUserBlue.png"), BindingMode.OneWay, 
				propertyChanged: (bindable, oldValue, newValue) => ((GridButton)bindable).iconImage.Source = (ImageSource)newValue);

		private static BindableProperty buttonTappedCommandProperty =
			BindableProperty.Create("ButtonTappedCommand", typeof(ICommand), typeof(GridButton), null, BindingMode.OneWay);

		private Label nicknameLabel;
		private Image iconImage;
		private Label buttonLabel;
		private string _buttonLabelText;

		public GridButton(string buttonLabelText = "", ImageSource backgroundImageSource = null)
		{
			// Must run before buttonLabel is created, because the label's initializer reads
			// ButtonLabelText.
			ButtonLabelText = buttonLabelText;

			BackgroundColor = Color.White;

			Padding = 0;
			MinimumHeightRequest = DefaultHeight;

			// TranslationY shifts the icon 11 down from the bottom of row 0, toward the nickname
			// in row 1.
			iconImage = new Image
			{
				HeightRequest = 30.0,
				WidthRequest = 30.0,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				TranslationY = 11
			};

			nicknameLabel = new Label
			{
				FontSize = FontHelper.Micro,
				FontFamily = CustomFontFamily.Bold,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Center,
				TranslationX = LegacyFunctions.OnPlatform(1, 0, 0),
				TranslationY = 3
			};

			buttonLabel = new Label
			{
				Text = ButtonLabelText,
				FontSize = FontHelper.Medium,
				FontFamily = CustomFontFamily.DefaultButton,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				TextColor = ColorPalette.PrimaryAppColor,
				TranslationY = LegacyFunctions.OnPlatform(3, 0, 0),
				HorizontalTextAlignment = TextAlignment.Center
			};

			// A fixed 60-unit column for icon and nickname, with the rest of the width for the
			// caption.
			ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
			};

			RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
			};

			// Added before every other child so it renders beneath them; the 0,2,0,2 span covers
			// both columns and both rows.
			if (backgroundImageSource != null)
			{
				var backgroundImage = new Image
				{
					Aspect = Aspect.AspectFill,
					Opacity = .4,
					IsOpaque = false,
					Source = backgroundImageSource
				};
				this.Children.Add(backgroundImage, 0, 2, 0, 2);
			}

			this.Children.Add(iconImage, 0, 0);
			this.Children.Add(nicknameLabel, 0, 1);
			this.Children.Add(buttonLabel, 0, 0);
			// Spanning the whole grid centers the caption over the full tile, on top of the icon
			// column.
			Grid.SetColumnSpan(buttonLabel, 2);
			Grid.SetRowSpan(buttonLabel, 2);

			var buttonTappedCommand = new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1
			};

			// The command runs only after the highlight finishes, roughly 250 ms after the tap.
			buttonTappedCommand.Tapped += async (s, e) =>
			{
				await HighlightButtonPress();
				ButtonTappedCommand.Execute(this);
			};

			GestureRecognizers.Add(buttonTappedCommand);
		}

		public static int DefaultHeight => 80;

		public static BindableProperty NicknameLabelTextProperty => nicknameLabelTextProperty;

		public static BindableProperty IconImageSourceProperty => iconImageSourceProperty;

		public static BindableProperty ButtonTappedCommandProperty => buttonTappedCommandProperty;

		/// <summary>
		/// The equality guard skips SetValue and the extra PropertyChanged when the same command is
		/// assigned again.
		/// </summary>
		public CommandEx ButtonTappedCommand
		{
			get => (CommandEx)GetValue(ButtonTappedCommandProperty);
			set
			{
				if (Equals(ButtonTappedCommand, value))
				{
					return;
				}
				SetValue(ButtonTappedCommandProperty, value);
				OnPropertyChanged();
			}
		}

		public string NicknameLabelText
		{
			get => (string)GetValue(NicknameLabelTextProperty);
			set
			{
				if (string.Equals(NicknameLabelText, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(NicknameLabelTextProperty, value);
				OnPropertyChanged();
			}
		}

		public ImageSource IconImageName
		{
			get => (ImageSource)GetValue(IconImageSourceProperty);

			set
			{
				if (Equals(IconImageName, value))
				{
					return;
				}

				SetValue(IconImageSourceProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Plain field, not bindable; buttonLabel copies this text once, during construction.
		/// </summary>
		public string ButtonLabelText
		{
			get => _buttonLabelText;

			set
			{
				if (string.Equals(_buttonLabelText, value, StringComparison.Ordinal))
				{
					return;
				}

				_buttonLabelText = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Flashes the tile: the icon and labels are removed and re-added after a full-tile BoxView
		/// so they render above it, with white text for the duration.
		/// </summary>
		private async Task HighlightButtonPress()
		{
			var boxView = new BoxView
			{
				BackgroundColor = ColorPalette.PrimaryAppColor,
			};

			this.Children.Remove(iconImage);
			this.Children.Remove(buttonLabel);
			this.Children.Remove(nicknameLabel);
			nicknameLabel.TextColor = ColorPalette.White;
			buttonLabel.TextColor = ColorPalette.White;
			this.Children.Add(boxView, 0, 2, 0, 2);
			this.Children.Add(iconImage, 0, 0);
			this.Children.Add(nicknameLabel, 0, 1);
			this.Children.Add(buttonLabel, 0, 0);
			Grid.SetColumnSpan(buttonLabel, 2);
			Grid.SetRowSpan(buttonLabel, 2);

			// Length of the highlight before the original look is restored.
			await Task.Delay(250);

			// Removes the box and re-adds the rest in their original order, resetting the caption
			// to the app color and the nickname to black.
			this.Children.Remove(boxView);
			this.Children.Remove(iconImage);
			this.Children.Remove(buttonLabel);
			this.Children.Remove(nicknameLabel);
			buttonLabel.TextColor = ColorPalette.PrimaryAppColor;
			nicknameLabel.TextColor = ColorPalette.Black;
			this.Children.Add(iconImage, 0, 0);
			this.Children.Add(nicknameLabel, 0, 1);
			this.Children.Add(buttonLabel, 0, 0);
			Grid.SetColumnSpan(buttonLabel, 2);
			Grid.SetRowSpan(buttonLabel, 2);
		}
	}
}
