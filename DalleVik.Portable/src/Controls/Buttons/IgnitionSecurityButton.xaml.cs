/*
 * Shows a tappable ignition-security badge whose icon, tint, status text and visibility follow a
 * bound VehicleIgnitionSecurityStatus. When that status is replaced, the control moves its
 * PropertyChanged subscriptions from the old status and its Summary to the new ones, then
 * recomputes its display outputs in UpdatePropertiesWithNewStatus. Later changes inside the status
 * become a forced, same-value re-raise of the bindable property, so those refreshes go through the
 * same change handler. A tap forces the same refresh and then runs the bound Command only when the
 * vehicle is eligible, not loading and meets the subscription requirements.
 */
using System;
using System.Windows.Input;
using DalleVik.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using static DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity.VehicleIgnitionSecurityStatus;
using DalleVik.Portable.Behaviors;
using Xamarin.CommunityToolkit.Effects;

namespace DalleVik.Portable.Controls.Buttons
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IgnitionSecurityButton : ContentView
	{
		public IgnitionSecurityButton()
		{
			// Created before InitializeComponent, so the IsImageFrameRounded callback can attach
			// this instance to ImageSourceFrame. The same instance is reused each time rounding is
			// turned back on.
			frameRoundCornerRadiusBehavior = new FrameRoundCornerRadiusBehavior();
			TintColor = Color.Transparent;
			vehicleIgnitionSecurityService = AppIoC.Resolve<IConnectedVehicleIgnitionSecurityService>();
			// Hidden until a status arrives. UpdatePropertiesWithNewStatus is the code here that
			// makes the control visible, and only for a status other than Unknown.
			IsVisible = false;
			InitializeComponent();
		}
		#region Property's
		/// <summary>
		/// Defaults to null. The change callback gets the old and new values (the lambda names the
		/// old one value) and passes both to Handle_VehicleIgnitionSecurityStatusPropertyChanged,
		/// which rewires subscriptions and redraws.
		/// </summary>
		public static BindableProperty VehicleIgnitionSecurityStatusProperty = BindableProperty.Create(
			nameof(VehicleIgnitionSecurityStatus),
			typeof(VehicleIgnitionSecurityStatus),
			typeof(IgnitionSecurityButton),
			default(VehicleIgnitionSecurityStatus),
			BindingMode.OneWay, default(BindableProperty.ValidateValueDelegate),
			(bindable, value, newValue) =>
			{
				if (bindable is IgnitionSecurityButton button)
				{
					button.Handle_VehicleIgnitionSecurityStatusPropertyChanged(value, newValue);
				}
			});
		public VehicleIgnitionSecurityStatus VehicleIgnitionSecurityStatus
		{
			get => (VehicleIgnitionSecurityStatus)GetValue(VehicleIgnitionSecurityStatusProperty);
			set
			{
				// Assigning a value equal to the current one is a no-op. The tap and status-change
				// handlers use SetValueCore with RaiseOnEqual to force the callback anyway when a
				// redraw is needed.
				if (Equals(VehicleIgnitionSecurityStatus, value))
				{
					return;
				}
				SetValue(VehicleIgnitionSecurityStatusProperty, value);
				OnPropertyChanged(nameof(VehicleIgnitionSecurityStatus));
			}
		}
		/// <summary>
		/// The tap handler calls Execute directly with CommandParameter and does not call
		/// CanExecute. Its own three conditions are the only gate.
		/// </summary>
		public static BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(IgnitionSecurityButton));
		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set
			{
				if (Equals(Command, value))
				{
					return;
				}
				SetValue(CommandProperty, value);
				OnPropertyChanged(nameof(Command));
			}
		}
		public static BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(IgnitionSecurityButton));
		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set
			{
				if (Equals(CommandParameter, value))
				{
					return;
				}
				SetValue(CommandParameterProperty, value);
				OnPropertyChanged(nameof(CommandParameter));
			}
		}
		/// <summary>
		/// Basic is the default value of IgnitionSecurityBadgeStyle.
		/// </summary>
		public enum IgnitionSecurityBadgeStyles
		{
			Basic = 0,
			ExclamationMark = 1
		}
		public static BindableProperty IgnitionSecurityBadgeStyleProperty = BindableProperty.Create(
			nameof(IgnitionSecurityBadgeStyle), 
			typeof(IgnitionSecurityBadgeStyles), 
			typeof(IgnitionSecurityButton), 
			IgnitionSecurityBadgeStyles.Basic);
		public IgnitionSecurityBadgeStyles IgnitionSecurityBadgeStyle
		{
			get => (IgnitionSecurityBadgeStyles)GetValue(IgnitionSecurityBadgeStyleProperty);
			set
			{
				if (IgnitionSecurityBadgeStyle == value)
				{
					return;
				}
				SetValue(IgnitionSecurityBadgeStyleProperty, value);
				OnPropertyChanged(nameof(IgnitionSecurityBadgeStyle));
			}
		}
		/// <summary>
		/// Defaults to 3. Every assigned value passes through CoerceBadgeOffset, so a negative
		/// offset is stored as its magnitude.
		/// </summary>
		public static BindableProperty BadgeOffsetProperty = BindableProperty.Create(
			nameof(BadgeOffset),
			typeof(double),
			typeof(IgnitionSecurityButton),
			3D,
			BindingMode.OneWay,
			null, null, null,
			new BindableProperty.CoerceValueDelegate(CoerceBadgeOffset));
		public double BadgeOffset
		{
			get => (double)GetValue(BadgeOffsetProperty);
			set
			{
				if (BadgeOffset == value)
				{
					return;
				}
				SetValue(BadgeOffsetProperty, value);
				OnPropertyChanged(nameof(BadgeOffset));
			}
		}
		public static BindableProperty BadgeSizeProperty = BindableProperty.Create(nameof(BadgeSize), typeof(double), typeof(IgnitionSecurityButton), 20D);
		public double BadgeSize
		{
			get => (double)GetValue(BadgeSizeProperty);
			set
			{
				if (BadgeSize == value)
				{
					return;
				}
				SetValue(BadgeSizeProperty, value);
				OnPropertyChanged(nameof(BadgeSize));
			}
		}

		public static BindableProperty BadgeBorderWidthProperty = BindableProperty.Create(nameof(BadgeBorderWidth), typeof(double), typeof(IgnitionSecurityButton), 2D);
		public double BadgeBorderWidth
		{
			get => (double)GetValue(BadgeBorderWidthProperty);
			set
			{
				if (BadgeBorderWidth == value)
				{
					return;
				}
				SetValue(BadgeBorderWidthProperty, value);
				OnPropertyChanged(nameof(BadgeBorderWidth));
			}
		}

		/// <summary>
		/// The image-name properties default to plain resource names. The On, Off, PendingOn and
		/// PendingOff names are chosen by status in UpdatePropertiesWithNewStatus, whose loading
		/// branch sets a fixed .png name instead of reading IsLoadingImageSource.
		/// </summary>
		public static BindableProperty IsLoadingImageSourceProperty = BindableProperty.Create(nameof(IsLoadingImageSource), typeof(string), typeof(IgnitionSecurityButton), "IgnitionSecurityBadgeLoadingIcon");
		public string IsLoadingImageSource
		{
			get => (string)GetValue(IsLoadingImageSourceProperty);
			set
			{
				// The comparison is ordinal and case-sensitive, so a name that differs only in
				// letter case counts as a new value.
				if (string.Equals(IsLoadingImageSource, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(IsLoadingImageSourceProperty, value);
				OnPropertyChanged(nameof(IsLoadingImageSource));
			}
		}

		public static BindableProperty IsOnImageSourceProperty = BindableProperty.Create(nameof(IsOnImageSource), typeof(string), typeof(IgnitionSecurityButton), "IgnitionSecurityBadgeOnIcon");
		public string IsOnImageSource
		{
			get => (string)GetValue(IsOnImageSourceProperty);
			set
			{
				if (string.Equals(IsOnImageSource, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(IsOnImageSourceProperty, value);
				OnPropertyChanged(nameof(IsOnImageSource));
			}
		}

		public static BindableProperty IsOffImageSourceProperty = BindableProperty.Create(nameof(IsOffImageSource), typeof(string), typeof(IgnitionSecurityButton), "IgnitionSecurityBadgeOffIcon");
		public string IsOffImageSource
		{
			get => (string)GetValue(IsOffImageSourceProperty);
			set
			{
				if (string.Equals(IsOffImageSource, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(IsOffImageSourceProperty, value);
				OnPropertyChanged(nameof(IsOffImageSource));
			}
		}

		public static BindableProperty IsPendingOnImageSourceProperty = BindableProperty.Create(nameof(IsPendingOnImageSource), typeof(string), typeof(IgnitionSecurityButton), "IgnitionSecurityBadgePendingOnIcon");
		public string IsPendingOnImageSource
		{
			get => (string)GetValue(IsPendingOnImageSourceProperty);
			set
			{
				if (string.Equals(IsPendingOnImageSource, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(IsPendingOnImageSourceProperty, value);
				OnPropertyChanged(nameof(IsPendingOnImageSource));
			}
		}

		public static BindableProperty IsPendingOffImageSourceProperty = BindableProperty.Create(nameof(IsPendingOffImageSource), typeof(string), typeof(IgnitionSecurityButton), "IgnitionSecurityBadgePendingOffIcon");
		public string IsPendingOffImageSource
		{
			get => (string)GetValue(IsPendingOffImageSourceProperty);
			set
			{
				if (string.Equals(IsPendingOffImageSource, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(IsPendingOffImageSourceProperty, value);
				OnPropertyChanged(nameof(IsPendingOffImageSource));
			}
		}
		
		public static BindableProperty IsImageFrameRoundedProperty = BindableProperty.Create(
			nameof(IsImageFrameRounded),
			typeof(bool),
			typeof(IgnitionSecurityButton),
			false,
			BindingMode.OneWay, default, 
			new BindableProperty.BindingPropertyChangedDelegate((BindableObject bindable, object value, object newValue) =>
			{
				if (bindable is IgnitionSecurityButton ignitionSecurityButton)
				{
					// True with no behaviors attached adds the shared rounding behavior. Every
					// other case, including true when the frame already has a behavior, clears all
					// of the frame's behaviors.
					if ((bool)newValue && ignitionSecurityButton.ImageSourceFrame.Behaviors.Count <= 0)
					{
						ignitionSecurityButton.ImageSourceFrame.Behaviors.Add(ignitionSecurityButton.frameRoundCornerRadiusBehavior);
					}
					else
					{
						ignitionSecurityButton.ImageSourceFrame.Behaviors.Clear();
					}
					// Runs after either branch, so ResolveLayoutChanges sees the frame's final
					// behavior list.
					ignitionSecurityButton.ResolveLayoutChanges();
				}
			}));
		public bool IsImageFrameRounded
		{
			get => (bool)GetValue(IsImageFrameRoundedProperty);
			set
			{
				if (IsImageFrameRounded == value)
				{
					return;
				}
				SetValue(IsImageFrameRoundedProperty, value);
				OnPropertyChanged(nameof(IsImageFrameRounded));
			}
		}

		/// <summary>
		/// When true (the default), Off and both Pending states keep a transparent tint; when false
		/// they are tinted ColorPalette.DisabledIconGray. On is transparent either way.
		/// </summary>
		public static BindableProperty IsDefaultColorProperty = BindableProperty.Create(nameof(IsDefaultColor), typeof(bool), typeof(IgnitionSecurityButton), true);
		public bool IsDefaultColor
		{
			get => (bool)GetValue(IsDefaultColorProperty);
			set
			{
				if (IsDefaultColor == value)
				{
					return;
				}
				SetValue(IsDefaultColorProperty, value);
				OnPropertyChanged(nameof(IsDefaultColor));
			}
		}

		/// <summary>
		/// Gates only the tap command and does not affect what is shown.
		/// </summary>
		public static BindableProperty IsVehicleRemoteEligibleProperty = BindableProperty.Create(nameof(IsVehicleRemoteEligible), typeof(bool), typeof(IgnitionSecurityButton), true);
		public bool IsVehicleRemoteEligible
		{
			get => (bool)GetValue(IsVehicleRemoteEligibleProperty);
			set
			{
				if (IsVehicleRemoteEligible == value)
				{
					return;
				}
				SetValue(IsVehicleRemoteEligibleProperty, value);
				OnPropertyChanged(nameof(IsVehicleRemoteEligible));
			}
		}
		
		/// <summary>
		/// Gates both the tap command and the display: while false, UpdatePropertiesWithNewStatus
		/// clears the image and hides the control. Setting it does not redraw by itself; the next
		/// status refresh or tap applies it.
		/// </summary>
		public static BindableProperty DoesVehicleMeetRcpSubscriptionRequirementsProperty = BindableProperty.Create(nameof(DoesVehicleMeetRcpSubscriptionRequirements), typeof(bool), typeof(IgnitionSecurityButton), true);
		public bool DoesVehicleMeetRcpSubscriptionRequirements
		{
			get => (bool)GetValue(DoesVehicleMeetRcpSubscriptionRequirementsProperty);
			set
			{
				if (DoesVehicleMeetRcpSubscriptionRequirements == value)
				{
					return;
				}
				SetValue(DoesVehicleMeetRcpSubscriptionRequirementsProperty, value);
				OnPropertyChanged(nameof(DoesVehicleMeetRcpSubscriptionRequirements));
			}
		}
		
		/// <summary>
		/// Display outputs are plain properties with protected setters, written by the constructor
		/// and UpdatePropertiesWithNewStatus. Each set raises PropertyChanged even when the value
		/// is unchanged.
		/// </summary>
		private string statusText;
		public string StatusText { get => statusText; protected set { statusText = value; OnPropertyChanged(nameof(StatusText)); } }
		private bool isLoading;
		public bool IsLoading { get => isLoading; protected set { isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
		
		private bool isPending;
		public bool IsPending { get => isPending; protected set { isPending = value; OnPropertyChanged(nameof(IsPending)); } }
		
		private string colorableImageSourceName;
		public string ColorableImageSourceName { get => colorableImageSourceName; protected set { colorableImageSourceName = value; OnPropertyChanged(nameof(ColorableImageSourceName)); } }
		
		private Color tintColor;
		public Color TintColor { get => tintColor; protected set { tintColor = value; OnPropertyChanged(nameof(TintColor)); } }
		
		#endregion Property's
		#region Data member's
		private IConnectedVehicleIgnitionSecurityService vehicleIgnitionSecurityService;
		private FrameRoundCornerRadiusBehavior frameRoundCornerRadiusBehavior;
		private bool showDebugInfo;
		#endregion Data member's

		#region Method's
		/// <summary>
		/// Redraws from the current status first, then runs Command only when all three gates hold.
		/// A null status or null Summary counts as not loading, so with both flags true the command
		/// still runs before any status is bound.
		/// </summary>
		protected void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
		{
			// RaiseOnEqual makes the change callback fire with oldValue and newValue as the same
			// instance, which takes the refresh-only branch of
			// Handle_VehicleIgnitionSecurityStatusPropertyChanged.
			SetValueCore(VehicleIgnitionSecurityStatusProperty, VehicleIgnitionSecurityStatus, SetValueFlags.RaiseOnEqual);
			if (IsVehicleRemoteEligible && (VehicleIgnitionSecurityStatus?.Summary?.IsLoading != true) && DoesVehicleMeetRcpSubscriptionRequirements)
			{
				Command?.Execute(CommandParameter);
			}
		}
		protected void Handle_VehicleIgnitionSecurityStatusPropertyChanged(object oldValue, object newValue)
		{
			// This is a reference comparison on object. The same instance means a forced re-raise,
			// so subscriptions are already in place and only the display is refreshed. Two nulls
			// also land here and return with no redraw.
			if (oldValue == newValue)
			{
				if (newValue is VehicleIgnitionSecurityStatus vehicleIgnitionSecurityStatus)
				{
					UpdatePropertiesWithNewStatus(vehicleIgnitionSecurityStatus);
				}
				return;
			}
			VehicleIgnitionSecurityStatus status = null;
			// Detaches from the outgoing status and its current Summary so their later changes no
			// longer drive this control.
			if (oldValue is VehicleIgnitionSecurityStatus priorVehicleIgnitionSecurityStatus)
			{
				priorVehicleIgnitionSecurityStatus.PropertyChanged -= Handle_StatusPropertyChanges;
				if (priorVehicleIgnitionSecurityStatus.Summary != null)
				{
					priorVehicleIgnitionSecurityStatus.Summary.PropertyChanged -= Handle_StatusPropertyChanges;
				}
			}
			// A null or non-status new value leaves status null, and the update below then clears
			// the image and hides the control.
			if (newValue is VehicleIgnitionSecurityStatus vehicleIgnitionSecurityStatus1)
			{
				status = vehicleIgnitionSecurityStatus1;
				status.PropertyChanged += Handle_StatusPropertyChanges;
				if (status.Summary != null)
				{
					status.Summary.PropertyChanged += Handle_StatusPropertyChanges;
				}
			}
			UpdatePropertiesWithNewStatus(status);
		}
		/// <summary>
		/// One handler serves PropertyChanged from both the status object and its Summary, so
		/// sender may be either.
		/// </summary>
		protected void Handle_StatusPropertyChanges(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// A replaced Summary is a new object, so it is subscribed here to keep its own changes
			// flowing in. This branch then redraws the icon, text and loading state from the
			// current status.
			if (e.PropertyName == nameof(VehicleIgnitionSecurityStatus.Summary))
			{
				if (VehicleIgnitionSecurityStatus?.Summary != null)
				{
					VehicleIgnitionSecurityStatus.Summary.PropertyChanged += Handle_StatusPropertyChanges;
				}
				UpdatePropertiesWithNewStatus(VehicleIgnitionSecurityStatus);
				return;
			}
			// A change to any other property, from the status or its Summary, is re-raised on the
			// bindable property with RaiseOnEqual. That routes it through the same-instance branch
			// of Handle_VehicleIgnitionSecurityStatusPropertyChanged and into
			// UpdatePropertiesWithNewStatus.
			SetValueCore(VehicleIgnitionSecurityStatusProperty, VehicleIgnitionSecurityStatus, SetValueFlags.RaiseOnEqual);
		}
		/// <summary>
		/// Maps a status onto IsPending, IsLoading, StatusText, TintColor, ColorableImageSourceName
		/// and IsVisible. Outputs a branch does not touch keep their previous values, such as
		/// StatusText while loading, or IsLoading and StatusText once hidden.
		/// </summary>
		protected void UpdatePropertiesWithNewStatus(VehicleIgnitionSecurityStatus status)
		{
			if (status != null && DoesVehicleMeetRcpSubscriptionRequirements)
			{
				IsPending = status.Status == IgnitionSecurityStatus.PendingOn || status.Status == IgnitionSecurityStatus.PendingOff;
				// Reads the bound property rather than the parameter. Every caller passes the
				// currently bound value, so both agree.
				IsLoading = VehicleIgnitionSecurityStatus?.Summary?.IsLoading == true;
				
				// Loading takes priority over the status switch: the loading icon is shown
				// untinted whatever the status is.
				if (IsLoading)
				{
					ColorableImageSourceName = "IgnitionSecurityBadgeLoadingIcon.png";
					TintColor = Color.Transparent;
				}
				else
				{
					// For example, Off with IsDefaultColor false gives OffText, gray tint and
					// IsOffImageSource. PendingOn shares OnText with On and differs only in its
					// image and tint.
					switch (status.Status)
					{
						case IgnitionSecurityStatus.On:
							StatusText = StringResources.OnText;
							TintColor = Color.Transparent;
							ColorableImageSourceName = IsOnImageSource;
							break;
						case IgnitionSecurityStatus.Off:
							StatusText = StringResources.OffText;
							TintColor = IsDefaultColor ? Color.Transparent : ColorPalette.DisabledIconGray;
							ColorableImageSourceName = IsOffImageSource;
							break;
						case IgnitionSecurityStatus.PendingOn:
							StatusText = StringResources.OnText;
							TintColor = IsDefaultColor ? Color.Transparent : ColorPalette.DisabledIconGray;
							ColorableImageSourceName = IsPendingOnImageSource;
							break;
						case IgnitionSecurityStatus.PendingOff:
							StatusText = StringResources.OffText;
							TintColor = IsDefaultColor ? Color.Transparent : ColorPalette.DisabledIconGray;
							ColorableImageSourceName = IsPendingOffImageSource;
							break;
						// Unknown and any other value clear the image and text but leave TintColor
						// as it was. The visibility line below then hides Unknown.
						default:
							ColorableImageSourceName = string.Empty;
							StatusText = string.Empty;
							break;
					}
				}
				
				// Evaluated even while loading, so an Unknown status stays hidden even with the
				// loading icon set.
				IsVisible = status.Status != IgnitionSecurityStatus.Unknown;
			}
			else
			{
				// Null status or unmet subscription requirements: clear the image and hide.
				ColorableImageSourceName = string.Empty;
				IsVisible = false;
			}
		}

		
		/// <summary>
		/// Coerces BadgeOffset: a double becomes its absolute value, so -5 becomes 5 and 4 stays 4.
		/// Any other value falls back to the default of 3.
		/// </summary>
		protected static object CoerceBadgeOffset(BindableObject bindable, object value)
		{
			if (value is double)
			{
				var val = (double)value;
				return Math.Abs(val);
			}
			return BadgeOffsetProperty.DefaultValue;
		}
		#endregion Method's
	}
}
