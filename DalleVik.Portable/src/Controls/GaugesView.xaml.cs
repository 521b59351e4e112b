/*
 * Builds a grid of gauge tiles from GaugeConfiguration. The top row shows an icon per default
 * gauge, and the bottom row shows its caption. One extra trailing column shows "+N" for the
 * additional gauges. The layout is rebuilt on construction, on binding context change, and, queued
 * through the thread helper, whenever GaugeConfiguration changes. A tap on a gauge runs
 * GaugeTappedCommand with that gauge's values as the parameter. The extra column runs
 * MoreButtonTappedCommand.
 */
using System;
using System.Linq;
using System.Windows.Input;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Gauge;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Effects;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using FFImageLoading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GaugesView
	{
		readonly IThreadInvocationHelper threadHelper;
		readonly bool showDebugInfo;

		public GaugesView()
		{
			AutomationId = nameof(GaugesView);

			// This must be assigned before any GaugeConfiguration change, because the change
			// handler dereferences it without a null check.
			threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
			InitializeComponent();
			// Row 0 holds the icons, with a height that depends on device width. Row 1 is a fixed
			// 35 units for the caption labels.
			SetRowDefinitions();

			LayoutControl();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// Rebuilds the layout because bindings may now resolve to a different
			// GaugeConfiguration.
			LayoutControl();
		}

		private void SetRowDefinitions()
		{
			RowSpacing = 0;
			RowDefinitions.Clear();
			var gaugesHeight = FontHelper.GetSizeByDeviceWidth(66, 66, 56);
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(gaugesHeight) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });									
		}

		public static BindableProperty GaugeConfigurationProperty =
			BindableProperty.Create(nameof(GaugeConfiguration),
									typeof(GaugeConfiguration),
									typeof(GaugesView),
									defaultBindingMode: BindingMode.OneWay,
									propertyChanged: GaugeConfigurationPropertyChangedHandler);
		public GaugeConfiguration GaugeConfiguration
		{
			get
			{
				return (GaugeConfiguration)GetValue(GaugeConfigurationProperty);
			}
			set
			{
				if (Equals(GaugeConfiguration, value))
					return;
				SetValue(GaugeConfigurationProperty, value);
				OnPropertyChanged();
			}
		}

		public static BindableProperty MoreButtonTappedCommandProperty =
			BindableProperty.Create(nameof(MoreButtonTappedCommand),
									typeof(ICommand),
									typeof(GaugesView),
									defaultBindingMode: BindingMode.OneWay);
		public ICommand MoreButtonTappedCommand
		{
			get
			{
				return (ICommand)GetValue(MoreButtonTappedCommandProperty);
			}
			set
			{
				if (Equals(MoreButtonTappedCommand, value))
					return;
				SetValue(MoreButtonTappedCommandProperty, value);
				OnPropertyChanged();
			}
		}

		public static BindableProperty GaugeTappedCommandProperty =
			BindableProperty.Create(nameof(GaugeTappedCommand),
									typeof(ICommand),
									typeof(GaugesView),
									defaultBindingMode: BindingMode.OneWay);
		public ICommand GaugeTappedCommand
		{
			get
			{
				return (ICommand)GetValue(GaugeTappedCommandProperty);
			}
			set
			{
				if (Equals(GaugeTappedCommand, value))
					return;
				SetValue(GaugeTappedCommandProperty, value);
				OnPropertyChanged();
			}
		}

		private static void GaugeConfigurationPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as GaugesView;
			if (view is null)
				return;

			// The rebuild is queued through the helper's BeginInvoke rather than run inline inside
			// the property-change callback.
			view.threadHelper.BeginInvoke(() => view.LayoutControl());
		}

		private void LayoutControl()
		{
			AutomationProperties.SetIsInAccessibleTree(this, true);
			// Children are cleared before the count check, so a null or empty configuration leaves
			// no tiles. Column definitions are only cleared past the check, so the old ones remain
			// in that case.
			Children.Clear();

			var gauges = GaugeConfiguration?.DefaultGauges;
			// A null configuration makes the comparison null-versus-0, which is not greater than
			// 0, so it returns here.
			if (!(GaugeConfiguration?.Count > 0)) return;

			ColumnDefinitions.Clear();
			// The <= runs one iteration past the end, where ElementAtOrDefault yields null and
			// that column becomes the more button. For example, 3 default gauges give columns 0 to
			// 3, with column 3 as "more". A null entry inside the list is treated the same way.
			for (int i = 0; i <= gauges.Count(); i++)
			{
				var gaugeValue = gauges.ElementAtOrDefault(i);

				bool isMoreButton = gaugeValue == null;
				if (isMoreButton)
				{
					// Placeholder values let the more column's GaugeView and caption show a
					// lowercased "more" text with value 0.
					gaugeValue = new GaugeValues { Text = StringResources.MoreText.ToLower(), Value = 0 };
				}

				ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var gaugeView = new GaugeView { GaugeValues = gaugeValue };
				// Children added later to cell (i, 0) stack above this GaugeView.
				Children.Add(gaugeView, i, 0);

				if (isMoreButton)
				{
					// Shows "+AdditionalGauges", grayed out when HasNotConnected is set.
					var moreLabel = new Label
					{
						Text = $"+{GaugeConfiguration.AdditionalGauges}",
						FontAttributes = FontAttributes.Bold,
						FontSize = FontHelper.Medium,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						TranslationY = Device.RuntimePlatform == Device.Android ? -1 : 0,
						TextColor = GaugeConfiguration.HasNotConnected ? ColorPalette.SyncStatusDisableBackgroundColor : ColorPalette.Black,
                        AutomationId = "GaugeMore"
                    };
					AutomationProperties.SetIsInAccessibleTree(moreLabel, true);
					var tapGesture = new TapGestureRecognizer();
					// The binding uses this view as its source, so the tap follows
					// MoreButtonTappedCommand even if the command is replaced after layout.
					tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(MoreButtonTappedCommand), source: this, mode: BindingMode.Default));
					moreLabel.GestureRecognizers.Add(tapGesture);
					Children.Add(moreLabel, i, 0);
				}
				else
				{
					var tapGesture = new TapGestureRecognizer();
					tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(GaugeTappedCommand), source: this, mode: BindingMode.Default));
					tapGesture.CommandParameter = gaugeValue;

					// DTC gauges expect Image to be a ColorableImageSource, which is tinted black.
					// Other gauges expect an ImageSource. A mismatched type throws
					// InvalidCastException at the cast.
					if (gaugeValue.GaugeType == GaugeType.DtcCode)
					{
						var image = new ColorableImage
						{
							HeightRequest = 28,
							WidthRequest = 28,
							Margin = new Thickness(1, 0, 0, 0),
							HorizontalOptions = LayoutOptions.Center,
							ColorableImageSource = (ColorableImageSource)gaugeValue.Image,
							TintColor = ColorPalette.Black,
                            AutomationId = $"Gauge{i}",

                        };
						AutomationProperties.SetIsInAccessibleTree(image, true);
                        Children.Add(image, i, 0);
						image.GestureRecognizers.Add(tapGesture);
					}
					else
					{
						var image = new SvgCachedImage
						{

							HeightRequest = 25,
							HorizontalOptions = LayoutOptions.Center,
							Source = (ImageSource)gaugeValue.Image,
                            AutomationId = $"Gauge{i}"
                        };
						AutomationProperties.SetIsInAccessibleTree(image, true);
						Children.Add(image, i, 0);
						image.GestureRecognizers.Add(tapGesture);
					}
				}

				// Captions and the more-button overlay are built only when the configuration is
				// connected. Otherwise row 1 stays empty.
				if (!GaugeConfiguration.HasNotConnected)
				{
					var textLabel = new Label
					{
						Text = gaugeValue.Text,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.StartAndExpand,
						VerticalTextAlignment = TextAlignment.Start,
						HorizontalTextAlignment = TextAlignment.Center,
                        AutomationId = $"GaugeText{i}",
                    };
					textLabel.Effects.Add(new TextAutoFontSizeEffect { NumberOfLines = 2, MinimumFontSize = 10 });
					AutomationProperties.SetIsInAccessibleTree(textLabel, true);
					// Spans column i to i + 1 and row 1 to 2, which is exactly cell (i, 1).
					Children.Add(textLabel, i, i + 1, 1, 2);	
					if (isMoreButton)
					{
						var moreButton = new ClearButtonOverlay
						{
							HeightRequest = 45,
							WidthRequest = 45,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center,
							BackgroundColor = Color.White,
							CornerRadius = 25,
						};
						moreButton.SetBinding(Button.CommandProperty, new Binding(nameof(MoreButtonTappedCommand), source: this, mode: BindingMode.Default));
						Children.Add(moreButton, i, 0);
						// Moves the overlay to the back of the child order, so it sits beneath the
						// GaugeView and the "+N" label in the same cell.
						LowerChild(moreButton);
					}
				}

			}


		}




	}








}
