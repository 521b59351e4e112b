/*
 * Builds the summary area of a top drawer that shows one riding-condition report from a
 * RidingConditionsDrawerViewModel. The summary has a colored condition badge next to the report
 * time, an optional description, and a row naming the reporter with a tappable abuse link. The
 * constructor stores the view model, hides the close button and the buttons/details row, then
 * calls LayoutDrawerView. CreateSummary builds the layout tree and binds each piece to view-model
 * properties, so displayed values follow the bindings instead of being copied in once.
 */
using System;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public class RidingConditionsDrawerView : TopDrawerView
	{
		private RidingConditionsDrawerViewModel viewModel;

		public RidingConditionsDrawerView(RidingConditionsDrawerViewModel viewModel)
		{
			// Stored before LayoutDrawerView runs, so anything built during that call can already
			// bind to it.
			this.viewModel = viewModel;
			IsCloseButtonVisible = false;
			ButtonsAndDetailsRowIsVisisble = false;

			LayoutDrawerView();
		}

		protected override View CreateSummary()
		{
			var outerStackLayout = new StackLayout
			{
				Padding = 15,
				Spacing = LegacyFunctions.OnPlatform(14, 10, 14),
			};

			var topStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };

			// Top margin shared by every label in this summary; its value differs by platform.
			var yOffset = LegacyFunctions.OnPlatform(2, 0, 0);

			var conditionLabel = new Label
			{
				FontFamily = CustomFontFamily.Bold,
				TextColor = ColorPalette.White,
				HorizontalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = FontHelper.Small,
				Margin = new Thickness(0, yOffset, 0, 0),
			};

			// Only this label and its frame get an explicit binding context. The other bound
			// elements here resolve their paths against a context inherited from an ancestor.
			conditionLabel.BindingContext = viewModel;
			conditionLabel.SetBinding(Label.TextProperty, (nameof(viewModel.ConditionReport)), converter: new RidingConditionTypeConverter());

			var conditionColorFrame = new StackLayout
			{
				Spacing = 0,
				MinimumWidthRequest = 30,
				Padding = new Thickness(5, 3, 5, 3),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Vertical,
			};
			conditionColorFrame.Children.Add(conditionLabel);

			conditionColorFrame.BindingContext = viewModel;
			// The same converter type feeds both the label text and this frame's background, so
			// one ConditionReport drives the badge wording and its color together.
			conditionColorFrame.SetBinding(VisualElement.BackgroundColorProperty, (nameof(viewModel.ConditionReport)), converter: new RidingConditionTypeConverter());

			topStackLayout.Children.Add(conditionColorFrame);

			var ConditionReportTimeLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = CustomFontFamily.Bold,
				TextColor = ColorPalette.Black,
				FontSize = FontHelper.Micro,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, yOffset, 0, 0),
			};

			ConditionReportTimeLabel.SetBinding(Label.TextProperty, (nameof(viewModel.ReportTimeString)));

			topStackLayout.Children.Add(ConditionReportTimeLabel);

			outerStackLayout.Children.Add(topStackLayout);

			var reportDescription = new ExtendedLabel
			{
				FontFamily = CustomFontFamily.Standard,
				LineSpacing = 4,
			};

			// The dotted path reads Description from the current ConditionReport, and the
			// converter is constructed with a limit of 500 for the drawer text.
			reportDescription.SetBinding(Label.TextProperty, $"{nameof(viewModel.ConditionReport)}.{nameof(viewModel.ConditionReport.Description)}", converter: new StringTruncationConverter(500));
			// Hidden when Description is null, empty or only whitespace. For example, "  " gives
			// false, so the stack leaves no blank gap.
			reportDescription.SetBinding(VisualElement.IsVisibleProperty, $"{nameof(viewModel.ConditionReport)}.{nameof(viewModel.ConditionReport.Description)}", converter: new SourceToTargetTypeConverter<string, bool>(d => !string.IsNullOrWhiteSpace(d)));

			outerStackLayout.Children.Add(reportDescription);

			// The star column gives the leftover width to the caption, while the two Auto columns
			// size to the rider name and the abuse link.
			var bottomGrid = new Grid
			{
				Padding = 0,
				ColumnSpacing = 5,
				RowSpacing = 0,
				RowDefinitions = {
					new RowDefinition { },
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
				},
			};

			// When ShouldShowReportedBy is false the whole row is hidden, including the abuse
			// link, whatever that link's own flag says.
			bottomGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.ShouldShowReportedBy));

			var reportedByLabel = new Label
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = CustomFontFamily.Standard,
				TextColor = ColorPalette.Gray,
				FontSize = FontHelper.Micro,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, yOffset, 0, 0),
				Text = StringResources.RidingConditionsReportedBy,
				LineBreakMode = LineBreakMode.NoWrap,
			};

			var reportedBy = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = CustomFontFamily.Standard,
				TextColor = ColorPalette.Gray,
				FontSize = FontHelper.Micro,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, yOffset, 0, 0),
			};

			reportedBy.SetBinding(Label.TextProperty, $"{nameof(viewModel.ConditionReport)}.{nameof(viewModel.ConditionReport.ReportedByRider)}");

			var reportAbuseLabel = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = CustomFontFamily.Standard,
				TextColor = ColorPalette.BlueExternalLinkColor,
				FontSize = FontHelper.Micro,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, yOffset, 0, 0),
				Text = StringResources.RidingConditionsReportAbuse,
			};

			reportAbuseLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.ShouldShowAbuseReportLink));

			var tgr = new TapGestureRecognizer();
			// Each tap starts ConfirmReportAbuse on the view model and awaits it inside the
			// handler.
			tgr.Tapped += async (s, e) => await viewModel.ConfirmReportAbuse();
			reportAbuseLabel.GestureRecognizers.Add(tgr);

			// Column indexes 0, 1 and 2 match the three column definitions above, all in the
			// single row 0.
			bottomGrid.Children.Add(reportedByLabel, 0, 0);
			bottomGrid.Children.Add(reportedBy, 1, 0);
			bottomGrid.Children.Add(reportAbuseLabel, 2, 0);

			outerStackLayout.Children.Add(bottomGrid);

			return outerStackLayout;
		}
	}
}
