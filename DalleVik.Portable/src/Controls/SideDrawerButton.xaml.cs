/*
 * Makes a drawer entry whose visible parts (TextLabel, ControlTapGestureRecognizer and
 * ControlBadgeCounter) come from the XAML loaded in the constructor. Each bindable property has a
 * change callback that copies the new value to the matching child, so the children only ever
 * mirror these properties. The CLR wrappers return early when the value is unchanged and otherwise
 * call SetValue, which triggers the callback. Change callbacks do not run for default values, so
 * the children keep their XAML settings until a property is actually set.
 */
using System;
using System.Windows.Input;
using DalleVik.Portable.I18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SideDrawerButton : ContentView
	{
		/// <summary>
		/// Maps to the badge's DisplayWhenZero; when true, the badge stays visible at a count of 0.
		/// </summary>
		public static readonly BindableProperty AlwaysShowCountProperty = BindableProperty.Create(nameof(AlwaysShowCount), typeof(bool), typeof(SideDrawerButton), false, propertyChanged: (bindable, oldValue, newValue) =>
		{
			((SideDrawerButton)bindable).UpdateAlwaysShowCount();
		});

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SideDrawerButton), null, propertyChanged: (bindable, oldValue, newValue) =>
		{
			((SideDrawerButton)bindable).UpdateText();
		});

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SideDrawerButton), null, propertyChanged: (bindable, oldValue, newValue) =>
		{
			((SideDrawerButton)bindable).UpdateCommand();
		});

		/// <summary>
		/// Defaults to Label's own default font size, so leaving FontSize unset matches a plain
		/// label.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SideDrawerButton), Label.FontSizeProperty.DefaultValue, propertyChanged: (bindable, oldValue, newValue) =>
		{
			((SideDrawerButton)bindable).UpdateFontSize();
		});

		public static readonly BindableProperty NumNotificationsProperty = BindableProperty.Create(nameof(NumNotifications), typeof(int), typeof(SideDrawerButton), 0, propertyChanged: (bindable, oldValue, newValue) =>
		{
			((SideDrawerButton)bindable).UpdateNumNotifications();
		});

		public static readonly BindableProperty PlayCounterAnimationProperty = BindableProperty.Create(nameof(PlayCounterAnimation), typeof(bool), typeof(SideDrawerButton), false, propertyChanged: (bindable, oldValue, newValue) =>
		{
			((SideDrawerButton)bindable).UpdatePlayCounterAnimation();
		});

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set
			{
				// The ordinal comparison is exact and case-sensitive, so "Home" and "home" count
				// as different and both update the label.
				if (string.Equals(Text, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(TextProperty, value);
				OnPropertyChanged(nameof(Text));
			}
		}

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set
			{
				// Equals on the current and new command uses the instance's own equality, so
				// assigning the same command again does nothing.
				if (Equals(Command, value))
				{
					return;
				}
				SetValue(CommandProperty, value);
				OnPropertyChanged(nameof(Command));
			}
		}

		public int NumNotifications
		{
			get { return (int)GetValue(NumNotificationsProperty); }
			set
			{
				if (NumNotifications == value)
				{
					return;
				}
				SetValue(NumNotificationsProperty, value);
				OnPropertyChanged(nameof(NumNotifications));
			}
		}

		public double FontSize
		{
			get { return (double)GetValue(FontSizeProperty); }
			set
			{
				// This is an exact double comparison, so 14.0 and 14.000001 count as different and
				// both update the label.
				if (FontSize == value)
				{
					return;
				}
				SetValue(FontSizeProperty, value);
				OnPropertyChanged(nameof(FontSize));
			}
		}

		public bool AlwaysShowCount
		{
			get { return (bool)GetValue(AlwaysShowCountProperty); }
			set
			{
				if (AlwaysShowCount == value)
				{
					return;
				}
				SetValue(AlwaysShowCountProperty, value);
				OnPropertyChanged(nameof(AlwaysShowCount));
			}
		}

		public bool PlayCounterAnimation
		{
			get { return (bool)GetValue(PlayCounterAnimationProperty); }
			set
			{
				if (PlayCounterAnimation == value)
				{
					return;
				}
				SetValue(PlayCounterAnimationProperty, value);
				OnPropertyChanged(nameof(PlayCounterAnimation));
			}
		}

		public SideDrawerButton()
		{
			// The named children exist only after this call, and every Update method dereferences
			// them.
			InitializeComponent();
		}

		void UpdateAlwaysShowCount()
		{
			ControlBadgeCounter.DisplayWhenZero = AlwaysShowCount;
		}

		void UpdateText()
		{
			TextLabel.Text = Text;
		}

		void UpdateCommand()
		{
			ControlTapGestureRecognizer.Command = Command;
		}

		void UpdateFontSize()
		{
			TextLabel.FontSize = FontSize;
		}

		void UpdateNumNotifications()
		{
			// Forwards the count unchanged; whether 0 hides the badge depends on DisplayWhenZero.
			ControlBadgeCounter.Count = NumNotifications;
		}

		void UpdatePlayCounterAnimation()
		{
			ControlBadgeCounter.PlayCounterAnimation = PlayCounterAnimation;
		}
	}
}
