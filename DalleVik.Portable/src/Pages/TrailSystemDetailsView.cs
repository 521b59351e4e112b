/*
 * Builds a scrollable details panel for a trail system in which nearly every label, image and
 * contact field takes its value and visibility from bindings, so it shows whatever BindingContext
 * the view receives; none is set here. The constructor stacks the sections in a fixed order,
 * wrapping values with three helpers that add a grey caption below, a bold title above, or a
 * rounded background with a caption row. The call-to-action buttons are the exception: they are
 * built directly from the view model's current TrailSystem and rebuilt whenever the view model
 * reports a "TrailSystem" change.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using XLabs.Platform.Device;

using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class TrailSystemDetailsView : ScrollView
	{
		private StackLayout stackViewContent;

		private StackLayout stackButtonsCallToAction;

		private TrailSystemDrawerViewModel viewModel;

		/// <summary>
		/// Used as the ScrollView's top inset, the content's side insets, the spacing between
		/// sections and buttons, and the button stack's bottom inset, so changing it shifts all of
		/// these together.
		/// </summary>
		private double padding;

		public TrailSystemDetailsView (IDisplay display, TrailSystemDrawerViewModel viewModel)
		{
			this.viewModel = viewModel;

			this.padding = 15.0;

			// Only the top inset is set here; the side insets come from stackViewContent's
			// padding.
			this.Padding = new Thickness (0, this.padding, 0, 0);

			this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.FillAndExpand;



			Image image = new Image {
				Aspect = Aspect.AspectFit,
				HeightRequest = 80,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Fill,
			};

			image.SetBinding (Image.SourceProperty, new Binding ("LogoImageSource"));

			image.SetBinding (VisualElement.IsVisibleProperty, new Binding ("LogoImageIsVisible"));


			var labelEventDate = new Label {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				YAlign = TextAlignment.Center,
				LineBreakMode = LineBreakMode.NoWrap,
			};

			labelEventDate.SetBinding (Label.TextProperty, new Binding ("EventDate"));

			// The visibility binding goes on the returned stack rather than the label, so the
			// "Event Dates" caption hides together with the value.
			StackLayout stackDescriptionBelowSpring = CreateStackDescriptionBelow (labelEventDate, "Event Dates");

			stackDescriptionBelowSpring.SetBinding (VisualElement.IsVisibleProperty, new Binding ("EventDateVisible"));


			var labelLength = new Label {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				YAlign = TextAlignment.Center,
				LineBreakMode = LineBreakMode.WordWrap,
			};

			labelLength.SetBinding (Label.TextProperty, new Binding ("Length"));

			// CreateGrid lays the label over a rounded background in row 0 and puts the "Length"
			// caption in row 1.
			Grid gridLength = CreateGrid (labelLength, "Length");

			gridLength.SetBinding (VisualElement.IsVisibleProperty, new Binding ("LengthVisible"));


			var labelArea = new Label {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				YAlign = TextAlignment.Center,
				LineBreakMode = LineBreakMode.WordWrap,
			};

			labelArea.SetBinding (Label.TextProperty, new Binding ("Area"));

			Grid gridArea = CreateGrid (labelArea, "Area");

			gridArea.SetBinding (VisualElement.IsVisibleProperty, new Binding ("AreaVisible"));


			// Length and Area sit side by side with FillAndExpand, so they share the row's width
			// when both are visible.
			var stackAreaOrLength = new StackLayout {
				Padding = 0,
				Spacing = this.padding,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Children = {
					gridLength,
					gridArea,
				}
			};


			var labelAdmissionFee = new Label {
				HorizontalOptions = LayoutOptions.Fill,
				LineBreakMode = LineBreakMode.WordWrap,
			};

			labelAdmissionFee.SetBinding (Label.TextProperty, new Binding ("AdmissionFee"));

			labelAdmissionFee.SetBinding (VisualElement.IsVisibleProperty, new Binding ("AdmissionFeeVisible"));


			var labelAddress = new Label {
				HorizontalOptions = LayoutOptions.Fill,
				LineBreakMode = LineBreakMode.WordWrap,
			};

			labelAddress.SetBinding (Label.TextProperty, new Binding ("Address"));


			var labelAddressDescription = new Label {
				TextColor = ColorPalette.Gray,
				HorizontalOptions = LayoutOptions.Fill,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)),
			};

			labelAddressDescription.SetBinding (Label.TextProperty, new Binding ("AddressDescription"));

			var labelwordStackAddressSpring = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				Padding = 0,
				Spacing = 0,
				Children = {
					labelAddress,
					labelAddressDescription
				}
			};

			// Visibility is bound on the address label alone; labelAddressDescription and the
			// wrapping stack are not tied to AddressVisible.
			labelAddress.SetBinding (VisualElement.IsVisibleProperty, new Binding ("AddressVisible"));


			var labelDescription = new Label {
				HorizontalOptions = LayoutOptions.Fill,
				LineBreakMode = LineBreakMode.WordWrap,
			};

			labelDescription.SetBinding (Label.TextProperty, new Binding ("Description"));

			labelDescription.SetBinding (VisualElement.IsVisibleProperty, new Binding ("DescriptionVisible"));


			// The width comes from IDisplay.DipWidth, in device-independent pixels.
			var contactView = new ContactView (true, display.DipWidth ());

			// These nested paths resolve through the bound object's Contact property.
			contactView.SetBinding (ContactView.AddressProperty, new Binding ("Contact.Address"));

			contactView.SetBinding (ContactView.EmailProperty, new Binding ("Contact.EmailAddress"));

			contactView.SetBinding (ContactView.PhoneProperty, new Binding ("Contact.Phone"));

			contactView.SetBinding (ContactView.WebsiteProperty, new Binding ("Contact.Website"));



			var stackContactInformation = CreateStackTitleAbove (contactView, "Contact Information");

			stackContactInformation.SetBinding (VisualElement.IsVisibleProperty, new Binding ("ContactViewVisible"));


			// This reads viewModel.TrailSystem.CallsToAction immediately, so TrailSystem and its
			// list must already be non-null when the view is constructed.
			this.stackButtonsCallToAction = CreateStackButtonsCallToAction ();


			this.stackViewContent = new StackLayout {
				Padding = new Thickness (this.padding, 0, this.padding, 0),
				Spacing = this.padding,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Children = {
					image,
					stackDescriptionBelowSpring,
					stackAreaOrLength,
					labelAdmissionFee,
					labelwordStackAddressSpring,
					labelDescription,
					stackContactInformation,
					this.stackButtonsCallToAction
				}
			};

			this.Content = this.stackViewContent;

			// Removing the old button stack and appending a fresh one keeps it as the last child,
			// because it was the final entry in the content stack.
			viewModel.PropertyChanged += (sender, e) => {

				if (e.PropertyName == "TrailSystem")
				{
					this.stackViewContent.Children.Remove (this.stackButtonsCallToAction);

					this.stackButtonsCallToAction = CreateStackButtonsCallToAction ();

					this.stackViewContent.Children.Add (this.stackButtonsCallToAction);
				}
			};
		}

		/// <summary>
		/// Each button has all four corners rounded and left-aligned text, and it loads its icon
		/// from an embedded resource. Its tap runs the view model's ShowCallToActionWebsite command
		/// with this specific call-to-action as the parameter.
		/// </summary>
		private ButtonWithTextAndIcon CreateButtonCallToAction(TrailSystem.TrailSystemCallToAction cta)
		{
			var button = new ButtonWithTextAndIcon(
				ButtonWithTextAndIconTextAlignment.Left, 
				topLeft: true, 
				bottomLeft: true,
				topRight: true,
				bottomRight: true) 
			{
				ButtonLabelText = cta.Hypertext,
				ButtonTappedCommand = new CommandEx(() => this.viewModel.ShowCallToActionWebsite.Execute(cta)),

				ButtonIconImageSource = ImageSource.FromResource ("DalleVik.Portable.Resources.IconExitApp.png"),
			};

			return button;
		}

		/// <summary>
		/// When obj is null, the grid holds only the background and the caption. A null or
		/// whitespace caption leaves row 1 empty, and because the row is Auto it then takes no
		/// height.
		/// </summary>
		private Grid CreateGrid (object obj, string optionalDescriptionText)
		{
			var grid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = 0,
				RowSpacing = 0,
				ColumnSpacing = 0,
			};


			// Row 0 holds the value over the background, and row 1 holds the caption beneath it.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });

			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });



			var backround = new BackgroundWithRoundedCorners (
				ColorPalette.SemiTransparent,
				true,
				true,
				true,
				true,
				ColorPalette.SemiTransparentBorder);

			// The background is added before the value stack, so the value is drawn on top of it
			// in the same cell.
			grid.Children.Add (backround, 0, 0);


			if (obj != null)
			{
				var stackDataPoint = new StackLayout {
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Fill,
					Padding = new Thickness(10,5,10,5),
					Spacing = 0,
				};


				// The exact type comparison means subclasses of Label or ContactView are not
				// added, and any other type leaves the padded stack empty.
				if (obj.GetType () == typeof(Label))
				{
					stackDataPoint.Children.Add ((Label)obj);
				}

				if (obj.GetType () == typeof(ContactView))
				{
					stackDataPoint.Children.Add ((ContactView)obj);
				}

				grid.Children.Add (stackDataPoint, 0, 0);
			}

			if (!string.IsNullOrWhiteSpace (optionalDescriptionText))
			{
				var labelDescription = new Label {
					Text = optionalDescriptionText,
					TextColor = ColorPalette.Gray,
					HorizontalOptions = LayoutOptions.Fill,
					XAlign = TextAlignment.Center,
					FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)),
				};

				grid.Children.Add (labelDescription, 0, 1);
			}


			return grid;
		}

		/// <summary>
		/// One button is created per call-to-action, in list order. An empty list yields an empty
		/// stack that still keeps its bottom padding.
		/// </summary>
		private StackLayout CreateStackButtonsCallToAction()
		{
			var stackButtonsCallToAction = new StackLayout
			{
				Padding = new Thickness(0, 0, 0, this.padding),
				Spacing = this.padding,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
			};


			foreach (TrailSystem.TrailSystemCallToAction cta in viewModel.TrailSystem.CallsToAction)
			{
				stackButtonsCallToAction.Children.Add (CreateButtonCallToAction (cta));
			}


			return stackButtonsCallToAction;
		}

		/// <summary>
		/// Unlike CreateGrid, obj is not null-checked here, so a null obj throws on GetType. The
		/// caption label is always added, even when its text is null or empty.
		/// </summary>
		private StackLayout CreateStackDescriptionBelow (object obj, string optionalDescriptionText)
		{
			var stackDescriptionBelow = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Padding = 0,
				Spacing = 0,
			};


			if (obj.GetType () == typeof(Label))
			{
				stackDescriptionBelow.Children.Add ((Label)obj);
			}

			if (obj.GetType () == typeof(ContactView))
			{
				stackDescriptionBelow.Children.Add ((ContactView)obj);
			}

			var labelOptionalDescription = new Label {
				Text = optionalDescriptionText,
				TextColor = ColorPalette.Gray,
				HorizontalOptions = LayoutOptions.Fill,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)),
			};

			stackDescriptionBelow.Children.Add (labelOptionalDescription);

			return stackDescriptionBelow;
		}

		/// <summary>
		/// A bold, centred, medium-size black title is placed first, and obj follows below it only
		/// if it is exactly a Label or a ContactView.
		/// </summary>
		private StackLayout CreateStackTitleAbove (object obj, string titleText)
		{
			var stackTitleText = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Padding = 0,
				Spacing = 0,
			};

			var labelTitle = new Label {
				Text = titleText,
				TextColor = ColorPalette.Black,
				FontAttributes = FontAttributes.Bold,
				XAlign = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Fill,
				FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label)),
			};
			stackTitleText.Children.Add (labelTitle);


			if (obj.GetType () == typeof(Label))
			{
				stackTitleText.Children.Add ((Label)obj);
			}

			if (obj.GetType () == typeof(ContactView))
			{
				stackTitleText.Children.Add ((ContactView)obj);
			}

			return stackTitleText;
		}
	}
}
