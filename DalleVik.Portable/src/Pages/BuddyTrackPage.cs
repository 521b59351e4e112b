/*
 * A Xamarin.Forms page for group tracking. It builds its whole layout the first time it appears
 * and ties every dynamic element to a BuddyTrackPageModel through bindings. The constructor stores
 * the model and adds two toolbar items bound to its commands. OnAppearing then fills a five-row
 * grid with a header row that holds a switch, a create-group button, instruction text, a section
 * header and a group list. The button, header and list show or hide with the model's
 * BuddyTrackerIsOn. The list height comes from the model's ListViewHeight, and tapping a row
 * toggles that group's IsSelected.
 */
using System;
using Xamarin.Forms;
using Akavache;
using DalleVik.Portable.PageModels;
using System.Reactive.Linq;
using Xamarin;
using Splat;
using System.Net.Http;
using System.ComponentModel;
using DalleVik.Portable.Services;
using DalleVik.Portable.Controls;

namespace DalleVik.Portable.Pages
{
	public class BuddyTrackPage : ContentPageBase, IEnableLogger, IMessenger
	{
		/// <summary>
		/// Set in the constructor so the layout and its event handlers are created only on the
		/// first OnAppearing. Later appearances keep the existing content.
		/// </summary>
		bool				firstOnAppearing;
		BuddyTrackPageModel pageModel;
		
		public BuddyTrackPage(BuddyTrackPageModel pageModel)
		{
			firstOnAppearing 			= true;
			this.pageModel 				= pageModel;
			this.BackgroundColor 		= ColorPalette.LightGray;
			this.Title 					= "Group Tracker";

			var cancelButton = new ToolbarItem();
			cancelButton.Text 							= "Back";
			cancelButton.Priority 						= 0;
			// No BindingContext is set on the toolbar items here, so these command bindings
			// resolve against whatever context the items receive from the page.
			cancelButton.SetBinding<BuddyTrackPageModel>(MenuItem.CommandProperty, vm => vm.DoneCommand);
			this.ToolbarItems.Add (cancelButton);

			ToolbarItem showMeProfile = new ToolbarItem ();
			showMeProfile.Text 							= "Profile";
			showMeProfile.Priority 						= 1;
			showMeProfile.SetBinding<BuddyTrackPageModel>(MenuItem.CommandProperty, vm => vm.ShowRiderProfile);
			this.ToolbarItems.Add (showMeProfile);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing ();

			// Without this guard, every later appearance would rebuild Content and attach another
			// PropertyChanged handler to the same model.
			if (firstOnAppearing) {

				firstOnAppearing = false;

				var trackTitleLabel = new Label () {					
					HorizontalOptions	= LayoutOptions.StartAndExpand,
					VerticalOptions 	= LayoutOptions.FillAndExpand,
					XAlign 				= TextAlignment.Start,
					YAlign 				= TextAlignment.End,
					Text 				= "Group Tracking",
					FontFamily 	= CustomFontFamily.DefaultLabel,
					FontAttributes = FontAttributes.Bold
				};

				var pageModelHook = new Label () {
					HorizontalOptions 	= LayoutOptions.StartAndExpand,
					VerticalOptions 	= LayoutOptions.FillAndExpand,
					XAlign 				= TextAlignment.Start,
					YAlign 				= TextAlignment.Start,
					FontFamily 	= CustomFontFamily.DefaultLabel,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
				};

				// Each bound element gets the model as its BindingContext explicitly, because this
				// class never sets one on the page itself.
				pageModelHook.BindingContext = pageModel;
				pageModelHook.SetBinding<BuddyTrackPageModel> (Label.TextProperty, vm => vm.RidersInRangeText);

				var titleStack = new StackLayout {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Padding = new Thickness (0, 0, 0, 0),
					Spacing = 0,
					Children = {
						trackTitleLabel,
						pageModelHook
					}
				};

				var buddyTrackSwitch = new Switch () {
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					IsToggled = false
				};

				buddyTrackSwitch.BindingContext = pageModel;
				// Switch.IsToggled binds two-way by default, so flipping the switch writes
				// BuddyTrackerIsOn back to the model. That in turn shows or hides the elements
				// bound to it below.
				buddyTrackSwitch.SetBinding<BuddyTrackPageModel> (Switch.IsToggledProperty, vm => vm.BuddyTrackerIsOn);

				var trackActionStack = new StackLayout {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand,
					BackgroundColor = Color.White,
					Orientation = StackOrientation.Horizontal,
					HeightRequest = 50,
					Padding = new Thickness (15, 0, 15, 0),
					Spacing = 0,
					Children = {
						titleStack,
						buddyTrackSwitch
					}
				};

				var infoTextLabel = new Label () {					
					HorizontalOptions	= LayoutOptions.FillAndExpand,
					VerticalOptions 	= LayoutOptions.Start,
					XAlign 				= TextAlignment.Center,
					YAlign 				= TextAlignment.Center,
					FontFamily 	= CustomFontFamily.DefaultLabel,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
				};

				infoTextLabel.BindingContext = pageModel;
				infoTextLabel.SetBinding<BuddyTrackPageModel> (Label.TextProperty, vm => vm.InstructionsText);

				var createStack = new StackLayout {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Start,
					Padding = new Thickness (15, 15, 15, 15),
					Spacing = 0,
					Children = {
						infoTextLabel
					}
				};

				// Takes the page's Width as it is when OnAppearing runs. It is not updated if the
				// page is resized later.
				var createGroupButton = new Button {
					Text = "CREATE A GROUP", 
					WidthRequest = this.Width,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Start
				};

				createGroupButton.BindingContext = pageModel;
				createGroupButton.SetBinding<BuddyTrackPageModel> (VisualElement.IsVisibleProperty, vm => vm.BuddyTrackerIsOn);
				createGroupButton.SetBinding<BuddyTrackPageModel> (Button.CommandProperty, vm => vm.CreateGroupCommand);

				var createGroupButtonStack = new StackLayout {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Fill,
					Padding = new Thickness (15, 0, 15, 0),
					Spacing = 0,
					Children = {
						createGroupButton
					}
				};

				// The header text is upper-cased inside CreateStackHeader.
				var groupsHeaderStack = CreateStackHeader ("Nearby Groups (Within 10 miles)");
				groupsHeaderStack.BindingContext = pageModel;
				groupsHeaderStack.SetBinding<BuddyTrackPageModel> (VisualElement.IsVisibleProperty, vm => vm.BuddyTrackerIsOn);

				// Creates a fresh BuddyTrackCell for each row. The bindings below resolve against
				// the BuddyTrackGroup item shown in that row.
				var riderGroupTemplate = new DataTemplate(()=> { 

					var cell = new BuddyTrackCell ();
					return cell;
				});

				riderGroupTemplate.SetBinding<BuddyTrackGroup>(BuddyTrackCell.GroupNameTextProperty, vm => vm.GroupName);
				riderGroupTemplate.SetBinding<BuddyTrackGroup>(BuddyTrackCell.GroupDescriptionTextProperty, vm => vm.GroupDescription);
				// Two-way, so a selection change made inside the cell flows back into the group's
				// IsSelected.
				riderGroupTemplate.SetBinding<BuddyTrackGroup>(BuddyTrackCell.IsSelectedProperty, vm => vm.IsSelected, BindingMode.TwoWay);

				var listView = new ListView()
				{
					HorizontalOptions 			= LayoutOptions.StartAndExpand,
					VerticalOptions 			= LayoutOptions.Start,
					RowHeight 					= 50,
					BackgroundColor 			= ColorPalette.White,
					SeparatorVisibility			= SeparatorVisibility.None,
					Footer 						= string.Empty,
				};

				listView.BindingContext = pageModel;
				listView.ItemTemplate 	= riderGroupTemplate;
				listView.SetBinding<BuddyTrackPageModel> (ListView.ItemsSourceProperty, vm => vm.RiderGroups);
				listView.SetBinding<BuddyTrackPageModel> (VisualElement.IsVisibleProperty, vm => vm.BuddyTrackerIsOn);

				// The page matches on the property name as a string and marshals the height change
				// onto the main thread, so the update reaches the view even if the event is raised
				// off the UI thread.
				pageModel.PropertyChanged += (sender, e) => {

					if(e.PropertyName == "ListViewHeight")
					{
						Device.BeginInvokeOnMainThread(()=>{

							listView.HeightRequest = pageModel.ListViewHeight;
						});
					}

				};

				// Rows act as toggles rather than a list selection. A tap flips the group's
				// IsSelected, for example from false to true, and a second tap flips it back to
				// false. Clearing SelectedItem lets the same row be tapped again. It also raises
				// ItemSelected once more with a null item, which the check skips.
				listView.ItemSelected += (sender, e) => {

					if(e.SelectedItem != null)
					{
						((BuddyTrackGroup)e.SelectedItem).IsSelected = !((BuddyTrackGroup)e.SelectedItem).IsSelected;
						listView.SelectedItem = null;
					}

				};


				// Row 0 is fixed at 50 to match trackActionStack's height. Rows 1 to 3 are Auto,
				// so they size to their content and shrink when that content is hidden. The star
				// row gives the list the remaining space.
				var gridLayout = new Grid {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Padding = new Thickness (0, 15, 0, 0),
					ColumnSpacing = 0,
					RowSpacing = 0,
					RowDefinitions = {
						new RowDefinition { Height = new GridLength (50, GridUnitType.Absolute) },
						new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
						new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
						new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
						new RowDefinition { Height = new GridLength (1, GridUnitType.Star) },
					},
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
					}
				};

				// Every child sits in column 0, and the row index sets the order from top to
				// bottom.
				gridLayout.Children.Add (trackActionStack, 0, 0);
				gridLayout.Children.Add (createGroupButtonStack, 0, 1);
				gridLayout.Children.Add (createStack, 0, 2);
				gridLayout.Children.Add (groupsHeaderStack, 0, 3);
				gridLayout.Children.Add (listView, 0, 4);
				
				this.Content 		= gridLayout;
			}
		}

		/// <summary>
		/// Builds a 30-unit-high section header whose label text is upper-cased, with 15 units of
		/// left padding and 6 of bottom padding. A null titleText throws at ToUpper.
		/// </summary>
		private StackLayout CreateStackHeader(string titleText)
		{
			var titleLabel = new  Label {
				Text = titleText.ToUpper(),
				HeightRequest = 30,
				YAlign = TextAlignment.End,
				FontSize 		= Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontFamily = CustomFontFamily.ItalicBlack,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center
			};		

			var titleStack = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness (15, 0, 0, 6),
				Spacing = 0,
				HeightRequest = 30,
				Children = {
					titleLabel
				}
			};

			return titleStack;
		}
	}

}
