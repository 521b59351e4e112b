/*
 * A light gray guest-mode panel that stacks an icon and description above a 44-unit
 * log-in-or-register button. An alert banner is overlaid at the top of the same first row. The
 * description, icon and button command bind by name to Description, IconPath and LoginCommand on
 * the binding context. The bottom row adds PagePadding of space below the button.
 */
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
	public class GuestModeGrayView : ContentView
	{
		private const int PagePadding = 15;

		private IFeatureService featureService;

		public GuestModeGrayView(IFeatureService featureService)
		{
			BackgroundColor = ColorPalette.LightGray;
			this.featureService = featureService;

			var content = new IconLabelStack();
			content.Icon.TintColor = ColorPalette.IconGray;
			content.DescriptionLabel.SetBinding(Label.TextProperty, "Description");
			// The font family depends on whether the motorcycle feature is enabled.
			content.DescriptionLabel.FontFamily = featureService.IsMotorcycleEnabled() ? CustomFontFamily.None : CustomFontFamily.Standard;
			// The converter wraps the bound IconPath string in a ColorableImageSource, as the
			// icon's property requires.
			content.Icon.SetBinding(ColorableImage.ColorableImageSourceProperty, "IconPath", converter: new SourceToTargetTypeConverter<string, ColorableImageSource>(s => new ColorableImageSource(s)));

			var logInOrRegisterButton = CreateLogInOrRegisterButton();
			logInOrRegisterButton.SetBinding(Button.CommandProperty, "LoginCommand");

			var grid = new Grid
			{
				BackgroundColor = ColorPalette.LightGray,
				Padding = 0,
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions = new RowDefinitionCollection
				{ 
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(44, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength(PagePadding, GridUnitType.Absolute) }
				},
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				},
			};
			grid.Children.Add(content, 0, 0);
			grid.Children.Add(logInOrRegisterButton, 0, 1);
			// The banner shares cell (0, 0) with the content and is added after it, so it draws on
			// top, pinned to the top edge by VerticalOptions.Start.
			grid.Children.Add(AddDataSignalBar(), 0, 0);
			Content = grid;
		}

		private Button CreateLogInOrRegisterButton()
		{
			return new ButtonSecondary
			{
				Text = StringResources.LogInOrRegisterWWButton.ToTitleCase(),
				Margin = new Thickness(PagePadding, 0, PagePadding, 0),
				AutomationId = "btnLogInOrRegisterToContinue"
			};
		}

		private ActiveAlertBannerView AddDataSignalBar()
		{
			// A new banner is resolved from the container each time this view is constructed.
			var activeAlertBannerView = AppIoC.Resolve<ActiveAlertBannerView>();
			activeAlertBannerView.HorizontalOptions = LayoutOptions.FillAndExpand;
			activeAlertBannerView.VerticalOptions = LayoutOptions.Start;

			return activeAlertBannerView;
		}

		private Button loginButton;
		/// <summary>
		/// The setter raises PropertyChanged only when a different instance is assigned. LoginLabel
		/// below follows the same rule.
		/// </summary>
		public Button LoginButton
		{
			get
			{
				return loginButton;
			}
			set
			{
				if (Equals(loginButton, value))
					return;

				loginButton = value;
				OnPropertyChanged();
			}
		}

		private Label loginLabel;
		public Label LoginLabel
		{
			get
			{
				return loginLabel;
			}
			set
			{
				if (Equals(loginLabel, value))
					return;

				loginLabel = value;
				OnPropertyChanged();
			}
		}
	}
}
