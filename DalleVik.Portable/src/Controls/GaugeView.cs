/*
 * Draws one gauge on a Skia canvas from its bound IGaugeValues. Whenever the GaugeValues bindable
 * property changes, the static change handler asks the surface to redraw. Any exception thrown by
 * InvalidateSurface is logged instead of being passed on.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Gauge;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
	public class GaugeView : SKCanvasView, IEnableLogger
	{
		private bool showDebugInfo;

		public GaugeView()
		{
			AutomationId = nameof(GaugeView);
		}

		public static BindableProperty GaugeValuesProperty =
			BindableProperty.Create(nameof(GaugeValues),
									typeof(IGaugeValues),
									typeof(GaugeView),
									defaultBindingMode: BindingMode.OneWay,
									propertyChanged: GaugeValuesPropertyChangedHandler);
		public IGaugeValues GaugeValues
		{
			get
			{
				return (IGaugeValues)GetValue(GaugeValuesProperty);
			}
			set
			{
				// Assigning an equal value returns early, so it neither triggers a redraw nor
				// raises PropertyChanged.
				if (Equals(GaugeValues, value))
					return;
				SetValue(GaugeValuesProperty, value);
				OnPropertyChanged();
			}
		}

		private static void GaugeValuesPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
		{
			try
			{
				(bindable as GaugeView).InvalidateSurface();
			}
			catch (Exception exception)
			{
				(bindable as GaugeView).Log().Error(exception, "Handled exception in SKCanvasView.InvalidateSurface.");
			}
		}

		
	}
}
