/*
 * Builds a form for creating or editing a tracker group: a table of input cells bound to
 * TrackerGroupEditPageModel, a block of explanatory text, and a save button, stacked under an
 * alert banner. The whole visual tree comes from CreateContent, which runs once in the constructor
 * and again whenever the model reports IsPasscodeRequired changing, so turning on the passcode
 * switch rebuilds the page with an extra passcode row. Name validation flows from the name cell's
 * settled text to ValidateNameCommand, and the resulting ErrorMessage both marks the cell and
 * disables the save button. Appearing and disappearing events reach the model after the base
 * handlers run.
 */
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class TrackerGroupEditPage : PageBase, IEnableLogger
    {
        /// <summary>
        /// Maximum number of characters the group name cell accepts, applied through
        /// SetInputMaxLength.
        /// </summary>
        const int MaxGroupNameLength = 13;

        readonly DeviceInformationServiceBase display;
        /// <summary>
        /// Chosen once in the constructor and used by every cell and label CreateContent builds, so
        /// rebuilt content keeps the same text size.
        /// </summary>
        readonly double fontSize;
        readonly TrackerGroupEditPageModel pageModel;

        /// <summary>
        /// Replaced by a new table on each CreateContent call.
        /// </summary>
        CustomTableView tableContent;

        public TrackerGroupEditPage(
            DeviceInformationServiceBase display,
            TrackerGroupEditPageModel pageModel)
        {
            this.display = display;
            this.pageModel = pageModel;

            BackgroundColor = ColorPalette.LightGray;

            fontSize = FontHelper.Medium;

            // Narrow screens get the smaller font: a smaller dimension of 320 picks Small, while
            // exactly 375 keeps Medium.
            if (this.display.SmallerDimension() < 375)
            {
                fontSize = FontHelper.Small;
            }

            this.SetBinding(TitleProperty, nameof(TrackerGroupEditPageModel.Title));

            // Rebuilding is the only way the passcode row appears or disappears, since
            // CreateContent decides at build time whether to add it; other property changes are
            // left to the existing bindings.
            this.pageModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(TrackerGroupEditPageModel.IsPasscodeRequired))
                {
                    CreateContent();
                }
                    
            };
            // First build of the page; later builds come only from the handler above.
            CreateContent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reports the screen view to analytics before the model's own appearing logic runs.
            App.Localytics.TagScreen("Tracker Group Create/Edit");

            pageModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The model is notified after the base page has finished its own disappearing work.
            pageModel.OnDisappearing();
        }

        void CreateContent()
        {
            // 64 per row gives a height of 192 without a passcode and 256 with one.
            int rowHeight = 64;
            int tableHeight = rowHeight * 3;

            // The fourth row is the passcode cell added further down under the same condition; if
            // the two checks disagree, the table height no longer fits its rows.
            if (pageModel.IsPasscodeRequired)
            {
                tableHeight = rowHeight * 4;
            }

            var nameCell = new ProfileInputCell
            {
                AutomationSuffix = "GroupName",
                Title = StringResources.TrackerGroupEditGroupName,
                Placeholder = StringResources.TrackerGroupEditGroupNickname,
                CellType = ProfileInputCellType.TextInput,
                FontSize = fontSize,
                BackgroundColor = Color.White,
            };

            nameCell.SetInputMaxLength(MaxGroupNameLength);
            // Each cell gets the model as its binding context directly, so its bindings resolve to
            // the model properties named here.
            nameCell.BindingContext = pageModel;
            nameCell.SetBinding(ProfileInputCell.InputProperty, nameof(TrackerGroupEditPageModel.Name));
            nameCell.SetBinding(ProfileInputCell.ErrorTextProperty, nameof(TrackerGroupEditPageModel.ErrorMessage));
            // The cell is flagged dirty whenever ErrorMessage holds text, such as a validation
            // message; a null or empty value clears the flag.
            nameCell.SetBinding(
                ProfileInputCell.InputIsMarkedDirtyProperty,
                new Binding(
                    nameof(TrackerGroupEditPageModel.ErrorMessage),
                    converter: new StringNotNullOrEmptyConverter()));
            nameCell.Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());

            // Each settled change of the name text raises InputSettledTextChanged, which this
            // behavior turns into a ValidateNameCommand call that can set ErrorMessage.
            var behavior = new EventToCommandBehavior
            {
                EventName = nameof(ProfileInputCell.InputSettledTextChanged)
            };

            behavior.SetBinding(EventToCommandBehavior.CommandProperty, nameof(TrackerGroupEditPageModel.ValidateNameCommand));
            nameCell.Behaviors.Add(behavior);

            var visibleNearbyCell = new ProfileInputCell(100)
            {
                AutomationSuffix = "VisibleNearby",
                Title = StringResources.GroupVisibleToNearbyRiders,
                CellType = ProfileInputCellType.Switch,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                BindingContext = pageModel
            };

            // The switch shows visibility while the model stores hiddenness: turning the switch on
            // writes IsHiddenToNearbyRiders = false back through the reversing converter, and a
            // model value of true shows the switch off.
            visibleNearbyCell.SetBinding(
                ProfileInputCell.IsToggledProperty,
                nameof(TrackerGroupEditPageModel.IsHiddenToNearbyRiders),
                BindingMode.TwoWay,
                new ReverseBooleanConverter());
            visibleNearbyCell.Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());

            var passwordRequiredCell = new ProfileInputCell(100)
            {
                AutomationSuffix = "PasscodeRequired",
                Title = StringResources.TrackerGroupEditPasscodeRequired,
                CellType = ProfileInputCellType.Switch,
                FontSize = fontSize,
                BackgroundColor = Color.White,
                BindingContext = pageModel
            };

            // Flipping this switch sets IsPasscodeRequired, which raises PropertyChanged and makes
            // the constructor's handler rebuild the whole page with or without the passcode row.
            passwordRequiredCell.SetBinding(
                ProfileInputCell.IsToggledProperty,
                nameof(TrackerGroupEditPageModel.IsPasscodeRequired),
                BindingMode.TwoWay);
            passwordRequiredCell.Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());

            tableContent = new CustomTableView
            {
                HeightRequest = tableHeight,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BindingContext = pageModel
            };

            // Rows appear in the order they are added: name, visibility switch, passcode switch,
            // then the optional passcode field.
            tableContent.AddView(nameCell, nameCell.StyleId);
            tableContent.AddView(visibleNearbyCell, visibleNearbyCell.StyleId);
            tableContent.AddView(passwordRequiredCell, passwordRequiredCell.StyleId);

            // Three info labels share one stack; the triggers below leave exactly one of them
            // visible for any combination of the two switches.
            var visibleInfoOff = new Label
            {
                Text = StringResources.GroupVisibleInfoAndPasswordOFF,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = this.fontSize
            };

            var visibleInfoOn = new Label
            {
                Text = StringResources.GroupVisibleInfoAndPasswordON,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = this.fontSize
            };

            var createGroupInfoLabel = new Label
            {
                Text = StringResources.CreateGroupInfo,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = this.fontSize
            };

            var LabelStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(20, 25),
                Spacing = 0
            };

            LabelStackLayout.Children.Add(createGroupInfoLabel);
            LabelStackLayout.Children.Add(visibleInfoOff);
            LabelStackLayout.Children.Add(visibleInfoOn);

            if (pageModel.IsPasscodeRequired == true)
            {
                // Uses a numeric keyboard; the field is created anew on every rebuild, and its
                // Input binding fills it from the model's Passcode.
                var passwordCell = new ProfileInputCell
                {
                    AutomationSuffix = "GroupPasscode",
                    Title = StringResources.TrackerGroupEditPasscode,
                    Placeholder = StringResources.TrackerGroupEditYourPasscode,
                    CellType = ProfileInputCellType.TextInput,
                    FontSize = fontSize,
                    KeyboardType = Keyboard.Numeric,
                    BackgroundColor = Color.White,
                    BindingContext = pageModel
                };

                passwordCell.SetBinding(ProfileInputCell.InputProperty, nameof(TrackerGroupEditPageModel.Passcode));
                passwordCell.Behaviors.Add(new LandscapeNotchSafeAreaToPaddingEffectBehavior());
                tableContent.AddView(passwordCell, passwordCell.StyleId);                
            }

            // Hides the create-group text when the group is visible to nearby riders
            // (IsHiddenToNearbyRiders false, reversed to true), so it shows only for hidden
            // groups.
            var visibleTriggerFalse = new MultiTrigger(typeof(Label));
            visibleTriggerFalse.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(
                    nameof(TrackerGroupEditPageModel.IsHiddenToNearbyRiders),
                    BindingMode.TwoWay,
                    converter: new ReverseBooleanConverter()),
                Value = true
            });
            visibleTriggerFalse.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            createGroupInfoLabel.Triggers.Add(visibleTriggerFalse );

            // A label carrying two single-condition triggers is hidden if either condition holds;
            // the passcode-off text is hidden when a passcode is required or when the group is
            // hidden, so it shows only for a visible group without a passcode.
            var infoPrivateOnTrigger = new MultiTrigger(typeof(Label));
            var infoPrivateOffTrigger = new MultiTrigger(typeof(Label));

            infoPrivateOnTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(nameof(TrackerGroupEditPageModel.IsPasscodeRequired), BindingMode.TwoWay),
                Value = true
            });

            infoPrivateOffTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(
                    nameof(TrackerGroupEditPageModel.IsHiddenToNearbyRiders),
                    BindingMode.TwoWay,
                    converter: new ReverseBooleanConverter()),
                Value = false
            });

            infoPrivateOnTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            infoPrivateOffTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            visibleInfoOff.Triggers.Add(infoPrivateOnTrigger);
            visibleInfoOff.Triggers.Add(infoPrivateOffTrigger);

            // Mirror of the previous pair: the passcode-on text is hidden when no passcode is
            // required or when the group is hidden, so it shows only when the visibility switch
            // and the passcode switch are both on.
            var infoVisibleOnTrigger = new MultiTrigger(typeof(Label));
            var infoVisibleOffTrigger = new MultiTrigger(typeof(Label));

            infoVisibleOnTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(nameof(TrackerGroupEditPageModel.IsPasscodeRequired), BindingMode.TwoWay),
                Value = false
            });

            infoVisibleOffTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(
                    nameof(TrackerGroupEditPageModel.IsHiddenToNearbyRiders),
                    BindingMode.TwoWay,
                    converter: new ReverseBooleanConverter()),
                Value = false
            });

            infoVisibleOnTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            infoVisibleOffTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            visibleInfoOn.Triggers.Add(infoVisibleOnTrigger);
            visibleInfoOn.Triggers.Add(infoVisibleOffTrigger);

            var createButton = new ButtonPrimary
            {
                Margin = new Thickness(20, 15), // Button margins
            };

            createButton.SetBinding(Button.CommandProperty, nameof(TrackerGroupEditPageModel.SaveCommand));
            createButton.SetBinding(Button.TextProperty, nameof(TrackerGroupEditPageModel.ToolbarRightText));
            // Saving is blocked while ErrorMessage holds text; the button becomes enabled again
            // once ErrorMessage turns null or empty.
            createButton.SetBinding(
                IsEnabledProperty,
                new Binding(
                    nameof(TrackerGroupEditPageModel.ErrorMessage),
                    converter: new IsNullOrEmptyConverter()));

            // Replacing Content discards the previous tree, including the earlier banner, cells
            // and triggers; the order here sets the vertical order on screen.
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0,
                Padding = 0,
                Children = {
                    AddDataSignalBar(),
                    tableContent,
                    LabelStackLayout,
                    createButton
                }
            };
        }

        Controls.Notifications.ActiveAlertBannerView AddDataSignalBar()
        {
            // Resolved from the app container on every call, so each rebuild asks for a banner
            // again; only its layout options are set here.
            var stackLayout = AppIoC.Resolve<Controls.Notifications.ActiveAlertBannerView>();
            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.VerticalOptions = LayoutOptions.Start;
            return stackLayout;
        }

        void OnPageModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Uses the same filter as the constructor's handler: only IsPasscodeRequired changes
            // lead to a rebuild.
            if (e.PropertyName == nameof(TrackerGroupEditPageModel.IsPasscodeRequired))
            {
                CreateContent();
            }
        }
    }
}
