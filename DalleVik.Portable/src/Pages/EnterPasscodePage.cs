/*
 * Builds a four-box passcode screen in code and binds the heading, the boxes, the error label, the
 * forgot-passcode link and a cancel toolbar item to properties and commands of the page model
 * given to the constructor. Each box accepts one numeric character through its validator
 * behaviors. TextChanged and BackspacePressedWhenEmpty handlers move focus forward after a digit
 * is typed and back when a box is cleared. While the page is showing, it listens to the model's
 * PropertyChanged and sends focus back to the first box when State changes or a non-empty
 * ErrorMessage is set.
 */
using System.ComponentModel;
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Converters;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class EnterPasscodePage : PageBase
	{
		/// <summary>
		/// Kept so the PropertyChanged handler can be attached in OnAppearing and detached again in
		/// OnDisappearing.
		/// </summary>
		private EnterPasscodePageModel pageModel;
		private CustomFontEntry passcodeNumber1;
		private CustomFontEntry passcodeNumber2;
		private CustomFontEntry passcodeNumber3;
		private CustomFontEntry passcodeNumber4;
		private Label errorLabel;

		public EnterPasscodePage(EnterPasscodePageModel pageModel)
		{
			this.pageModel = pageModel;

			var rootView = new StackLayout();
			rootView.Children.Add(CreateHeadingLabel());
			rootView.Children.Add(CreatePasscodeEntryStack());
			rootView.Children.Add(CreateErrorLabel());
			rootView.Children.Add(CreateForgotPasscodeLabel());

			Content = rootView;

			AddCancelToolbarButton();
			// Must run after CreatePasscodeEntryStack, because the handlers use the passcodeNumber
			// fields, which stay null until that method assigns them.
			SetUpEntryTextChangedHandlers();
		}

		protected override void OnAppearing()
		{
			// Subscribing here and unsubscribing in OnDisappearing means model changes only move
			// focus while this page is on screen.
			pageModel.PropertyChanged += PageModelPropertyChanged;
			passcodeNumber1.Focus();

			App.Localytics.TagScreen("Youth Enter Passcode Page");
		}

		protected override void OnDisappearing()
		{
			pageModel.PropertyChanged -= PageModelPropertyChanged;
		}

		private Label CreateHeadingLabel()
		{
			var label = new Label
			{
				FontSize = FontHelper.Large,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(15, 100, 15, 10),
			};

			label.SetBinding(Label.TextProperty, "HeadingLabelText");

			return label;
		}

		private StackLayout CreatePasscodeEntryStack()
		{
			// Each box's Text is bound two-way to its own model property, so clearing a box in
			// FocusField also clears that model field.
			passcodeNumber1 = CreatePasscodeEntryControl("Field1Text", "passcodeNumber1");
			passcodeNumber2 = CreatePasscodeEntryControl("Field2Text", "passcodeNumber2");
			passcodeNumber3 = CreatePasscodeEntryControl("Field3Text", "passcodeNumber3");
			passcodeNumber4 = CreatePasscodeEntryControl("Field4Text", "passcodeNumber4");

			var stackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Spacing = 10,
			};

            stackLayout.Children.Add(passcodeNumber1);
            stackLayout.Children.Add(passcodeNumber2);
            stackLayout.Children.Add(passcodeNumber3);
            stackLayout.Children.Add(passcodeNumber4);

			return stackLayout;
		}

		private CustomFontEntry CreatePasscodeEntryControl(string bindingProperty, string automationId)
		{
			var entry = new CustomFontEntry
			{
				AutomationId = automationId,
				Keyboard = Keyboard.Numeric,
				FontSize = FontHelper.Large,
				WidthRequest = 65,
				HeightRequest = 75,
				HasBorder = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};

			// ReverseBooleanConverter disables every box once TooManyAttempts becomes true.
			entry.SetBinding(VisualElement.IsEnabledProperty, "TooManyAttempts", converter: new ReverseBooleanConverter());
			entry.SetBinding(Entry.TextProperty, bindingProperty, BindingMode.TwoWay);
			entry.Behaviors.Add(new EntryLengthValidatorBehavior(1));
			entry.Behaviors.Add(new EntryNumericValidatorBehavior());

			return entry;
		}

		private Label CreateErrorLabel()
		{
			errorLabel = new Label
			{
				TextColor = Color.Red,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, 10, 0, 0)
			};

			errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
			// The label is hidden for null, empty or whitespace-only messages; for example, " "
			// hides it, while "Wrong passcode" shows it.
			errorLabel.SetBinding(VisualElement.IsVisibleProperty, "ErrorMessage", converter: new SourceToTargetTypeConverter<string, bool>(errorText =>
			{
				if (!string.IsNullOrWhiteSpace(errorText))
				{
					return true;
				}

				return false;
			}));

			return errorLabel;
		}

		private Label CreateForgotPasscodeLabel()
		{
			var label = new Label
			{
				AutomationId = "forgotPasscodeLabel",
				Text = StringResources.ForgotPasscode,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, 10, 0, 0)
			};

			// The link is shown only in the EnterCurrent state and is hidden in every other
			// PasscodePageState.
			label.SetBinding(VisualElement.IsVisibleProperty, "State", converter: new SourceToTargetTypeConverter<PasscodePageState, bool>(state =>
			{
				return state == PasscodePageState.EnterCurrent;
			}));
			label.Effects.Add(Effect.Resolve("RideCommand.LabelUnderlineEffect"));

			var tapGesture = new TapGestureRecognizer();
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ForgotPasscodeCommand");
			label.GestureRecognizers.Add(tapGesture);

			return label;
		}

		private void AddCancelToolbarButton()
		{
			var toolbarItem = new ToolbarItem
			{
				AutomationId = "cancelButton",
				Text = StringResources.CancelText,
				Priority = 0
			};

			toolbarItem.SetBinding(MenuItem.CommandProperty, "CancelCommand");
			ToolbarItems.Add(toolbarItem);
		}

		private void SetUpEntryTextChangedHandlers()
		{
			// The guard ignores changes made while this box is unfocused. FocusField clears a box
			// before focusing it, so moving into box 1 gives an empty-text change that is ignored
			// here instead of cascading further.
			passcodeNumber1.TextChanged += (sender, e) =>
			{
				if (sender is EnterPasscodePageModel || !passcodeNumber1.IsFocused)
				{
					return;
				}

				if (!string.IsNullOrWhiteSpace(e.NewTextValue))
				{
					FocusField(passcodeNumber2);
				}
			};

			passcodeNumber2.TextChanged += (sender, e) =>
			{
				if (sender is EnterPasscodePageModel || !passcodeNumber2.IsFocused)
				{
					return;
				}

				// Clearing box 2 while it has focus moves back to box 1, which FocusField also
				// clears. Typing a digit moves forward to box 3.
				if (string.IsNullOrWhiteSpace(e.NewTextValue))
				{
					FocusField(passcodeNumber1);
				}
				else
				{
					FocusField(passcodeNumber3);
				}
			};
			// Backspace on an already empty box steps back to the previous box, which FocusField
			// clears.
			passcodeNumber2.BackspacePressedWhenEmpty += (s, e) => FocusField(passcodeNumber1);

			passcodeNumber3.TextChanged += (sender, e) =>
			{
				if (sender is EnterPasscodePageModel || !passcodeNumber3.IsFocused)
				{
					return;
				}

				if (string.IsNullOrWhiteSpace(e.NewTextValue))
				{
					FocusField(passcodeNumber2);
				}
				else
				{
					FocusField(passcodeNumber4);
				}
			};
			passcodeNumber3.BackspacePressedWhenEmpty += (s, e) => FocusField(passcodeNumber2);

			// Box 4 has no TextChanged handler, so typing the last digit leaves focus there.
			passcodeNumber4.BackspacePressedWhenEmpty += (s, e) => FocusField(passcodeNumber3);
		}

		private void PageModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(pageModel.ErrorMessage):
					// Only a non-empty message restarts entry at box 1. Clearing the error does
					// not move focus.
					if (!string.IsNullOrEmpty(((EnterPasscodePageModel)sender).ErrorMessage))
					{
						FocusField(passcodeNumber1);
					}
					break;
				case nameof(pageModel.State):
					FocusField(passcodeNumber1);
					break;
			}
		}

		private void FocusField(Entry entry)
		{
			// Clearing before focusing means moving into any box erases the digit it held. Because
			// the change happens while the box is unfocused, the TextChanged guards ignore it.
			entry.Text = string.Empty;
			entry.Focus();
		}
	}
}
