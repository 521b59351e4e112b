/*
 * A Grid-based panel whose height the user changes by dragging, reported through a touch effect,
 * with the height clamped between a fixed minimum and the bindable MaxHeightPanel. Crossing a
 * threshold height flips SnapActionsToBottom, whose change callback switches the save button's
 * horizontal layout. Bindable properties carry the route name, distance, stops, colour and palette
 * command, and a colour change repaints the picker box. On iOS, focusing the name entry animates
 * the panel to its maximum height and unfocusing animates it back to the height saved at focus.
 * Releasing a touch sets the name grid's visibility from the direction of the last move.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    public partial class ResizablePanelView : Grid
    {
        /// <summary>
        /// Upper bound for dragging and the iOS focus animation target. With the default of -1, the
        /// drag clamp's upper branch sets HeightRequest to -1 for any height at or above the
        /// minimum.
        /// </summary>
        public static readonly BindableProperty MaxHeightPanelProperty =
            BindableProperty.Create(
                propertyName: "MaxHeightPanel",
                returnType: typeof(double),
                declaringType: typeof(ResizablePanelView),
                defaultValue: -1.0,
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty RouteDistanceProperty =
            BindableProperty.Create(
                propertyName: "RouteDistance",
                returnType: typeof(string),
                declaringType: typeof(ResizablePanelView),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty PlannedRideNameProperty =
            BindableProperty.Create(
                propertyName: "PlannedRideName",
                returnType: typeof(string),
                declaringType: typeof(ResizablePanelView),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty RouteStopsProperty =
            BindableProperty.Create(
                propertyName: "RouteStops",
                returnType: typeof(ObservableCollection<RouteStopViewModel>),
                declaringType: typeof(ResizablePanelView),
                defaultValue: default(ObservableCollection<RouteStopViewModel>),
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// OneWayToSource, so values the drag sets here flow out to the binding source. The
        /// callback re-lays out the save button on every change.
        /// </summary>
        public static readonly BindableProperty SnapActionsToBottomProperty =
            BindableProperty.Create(
                propertyName: "SnapActionsToBottom",
                returnType: typeof(bool),
                declaringType: typeof(ResizablePanelView),
                defaultValue: default(bool),
                defaultBindingMode: BindingMode.OneWayToSource,
                propertyChanged: (bindable, oldValue, newValue) => ((ResizablePanelView)bindable).UpdateButtonHorizontalOptions());

        /// <summary>
        /// Defaults to the palette's primary colour, and each change is copied onto colorPickerBox.
        /// </summary>
        public static readonly BindableProperty SelectedPlannedRideColorProperty =
            BindableProperty.Create(
                propertyName: "SelectedPlannedRideColor",
                returnType: typeof(Color),
                declaringType: typeof(ResizablePanelView),
                defaultValue: ColorPalette.PrimaryAppColor,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ResizablePanelView)bindable).UpdateBackgroundColor((Color)newValue));

        public static readonly BindableProperty PalletePickerCommandProperty =
            BindableProperty.Create(
                propertyName: "PalletePickerCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(ResizablePanelView),
                defaultValue: default(ICommand),
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Lower clamp for the dragged height, applied after every move.
        /// </summary>
        private const double RouteDetailsMinHeight = 137;
        //constant to determine when should snap right actions buttons to the right or under the stops
        private const double RouteDetailsHeightThreshold = 300;
        
        /// <summary>
        /// Together with touchId, limits dragging to the first finger pressed; presses and moves
        /// from other touch ids are ignored until that finger is released.
        /// </summary>
        private bool isBeingDragged = false;
        private long touchId;

        /// <summary>
        /// Direction of the most recent move. It starts false, so a release before any move hides
        /// the name grid.
        /// </summary>
        private bool isGoingUp;

        /// <summary>
        /// Height captured when the name entry gains focus, used as the iOS unfocus animation
        /// target.
        /// </summary>
        private double panelHeightBeforeFocus;

        private Animation panelSlideAnimation;

        public ResizablePanelView()
        {
            InitializeComponent();
        }

        public string PlannedRideName
        {
            get { return (string)GetValue(PlannedRideNameProperty); }
            // Each setter skips the write when the value is unchanged, then raises PropertyChanged
            // under the property's own name.
            protected set
            {
                if (string.Equals(PlannedRideName, value))
                {
                    return;
                }

                SetValue(PlannedRideNameProperty, value);
                OnPropertyChanged();
            }
        }

        public double MaxHeightPanel
        {
            get { return (double)GetValue(MaxHeightPanelProperty); }
            protected set
            {
                if (MaxHeightPanel == value)
                {
                    return;
                }

                SetValue(MaxHeightPanelProperty, value);
                OnPropertyChanged();
            }
        }

        public string RouteDistance
        {
            get { return (string)GetValue(RouteDistanceProperty); }
            protected set
            {
                if (string.Equals(RouteDistance, value))
                {
                    return;
                }

                SetValue(RouteDistanceProperty, value);
                OnPropertyChanged();
            }
        }
        
        public ObservableCollection<RouteStopViewModel> RouteStops
        {
            get { return (ObservableCollection<RouteStopViewModel>)GetValue(RouteStopsProperty); }
            protected set
            {
                if (Equals(RouteStops, value))
                {
                    return;
                }

                SetValue(RouteStopsProperty, value);
                OnPropertyChanged();
            }
        }

        public bool SnapActionsToBottom
        {
            get => (bool)GetValue(SnapActionsToBottomProperty);
            set
            {
                if (SnapActionsToBottom == value)
                {
                    return;
                }

                SetValue(SnapActionsToBottomProperty, value);
                OnPropertyChanged();
            }
        }

        public Color SelectedPlannedRideColor
        {
            get => (Color)GetValue(SelectedPlannedRideColorProperty);
            set
            {
                if (SelectedPlannedRideColor == value)
                {
                    return;
                }

                SetValue(SelectedPlannedRideColorProperty, value);
                OnPropertyChanged();
            }
        }
        
        public ICommand PalletePickerCommand
        {
            get { return (ICommand)GetValue(PalletePickerCommandProperty); }
            set
            {
                if (Equals(PalletePickerCommand, value))
                {
                    return;
                }

                SetValue(PalletePickerCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unfocuses only when the name grid is shown and the entry actually has focus, and does
        /// nothing otherwise.
        /// </summary>
        public void UnfocusEntry()
        {
            if (nameGrid.IsVisible && plannedRideNameEntry.IsFocused)
            {
                plannedRideNameEntry.Unfocus();
            }
        }

        public void PlannedRideNameEntry_Focused(object sender, FocusEventArgs e)
        {
            // Saved on every platform, but only iOS animates the panel here and uses the saved
            // height again on unfocus.
            panelHeightBeforeFocus = HeightRequest;
            if (Device.RuntimePlatform == Device.iOS)
            {
                AnimatePanel(HeightRequest, MaxHeightPanel);
            }
        }

        public void PlannedRideNameEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                AnimatePanel(HeightRequest, panelHeightBeforeFocus);
            }
        }

        /// <summary>
        /// Writes the label and entry directly and leaves the PlannedRideName bindable property
        /// untouched.
        /// </summary>
        public void SetPlannedRideName(string plannedRideName)
        {
            plannedRideNameLabel.Text = plannedRideName;
            plannedRideNameEntry.Text = plannedRideName;
        }

        private void UpdateButtonHorizontalOptions()
        {
            // Snapped below the stops, the save button stretches across the width; otherwise it
            // sits at the right end.
            if (SnapActionsToBottom)
            {
                saveButton.HorizontalOptions = LayoutOptions.Fill;
            }
            else
            {
                saveButton.HorizontalOptions = LayoutOptions.End;
            }
        }

        private void UpdateBackgroundColor(Color color)
        {
            colorPickerBox.BackgroundColor = color;
        }

        private void AnimatePanel(double start, double end)
        {
            // Each animation tick writes the interpolated value into HeightRequest, moving from
            // start to end over 300 ms with cubic easing.
            panelSlideAnimation = new Animation(f => HeightRequest = f, start, end);
            panelSlideAnimation.Commit(this, nameof(panelSlideAnimation), length: 300, easing: Easing.CubicInOut);
        }

        /// <summary>
        /// Resizes the panel by each move's vertical offset from the touched element. A positive Y
        /// shrinks it and a negative Y grows it by that many units. For example, at height 250 a
        /// move with Y = -60 gives 310, which is above 300, so SnapActionsToBottom becomes true and
        /// isGoingUp true.
        /// </summary>
        private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    if (!isBeingDragged)
                    {
                        isBeingDragged = true;
                        touchId = args.Id;
                    }
                    break;
                case TouchActionType.Moved:
                    if (isBeingDragged && touchId == args.Id)
                    {
                        if (args.Location.Y > 0)
                        {
                            HeightRequest -= Math.Abs(args.Location.Y);
                            // The snap flag is cleared only while shrinking and set only while
                            // growing, so a move that leaves the height on the same side of 300
                            // changes nothing.
                            if (HeightRequest < RouteDetailsHeightThreshold)
                            {
                                SnapActionsToBottom = false;
                            }
                            isGoingUp = false;
                        }
                        else
                        {
                            HeightRequest += Math.Abs(args.Location.Y);
                            if (HeightRequest > RouteDetailsHeightThreshold)
                            {
                                SnapActionsToBottom = true;
                            }
                            isGoingUp = true;
                        }

                        // The clamp runs after the threshold checks, so snapping is decided on the
                        // unclamped height. For example, with MaxHeightPanel 500, height 480 and Y
                        // = -50, the height reaches 530, snapping turns on, and the height is then
                        // clamped to 500.
                        if (HeightRequest < RouteDetailsMinHeight)
                        {
                            HeightRequest = RouteDetailsMinHeight;
                        }
                        else if (HeightRequest > MaxHeightPanel)
                        {
                            HeightRequest = MaxHeightPanel;
                        }
                    }
                    break;
                case TouchActionType.Released:
                    // Only the tracked finger ends the drag, but the name grid visibility below is
                    // updated on any release.
                    if (isBeingDragged && touchId == args.Id)
                    {
                        isBeingDragged = false;
                    }
                    nameGrid.IsVisible = isGoingUp;
                    break;
            }
        }

        /// <summary>
        /// Marks every drop on the panel as handled without reading its data.
        /// </summary>
        private void DropGestureRecognizer_Drop(object sender, DropEventArgs e)
        {
            e.Handled = true;
        }
    }
}
