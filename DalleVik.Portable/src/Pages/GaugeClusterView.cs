/*
 * Builds a fixed 289 by 107 panel holding a background image stretched to fill it, with several
 * gauge views placed over it at absolute pixel positions. The constructor picks the layout by
 * gauge type: Left shows compass, battery, fuel, air intake and engine temperature, and any other
 * type shows GPS speed, vehicle speed, gear and rpm. Every gauge takes its data from the view
 * model and the display passed to the constructor.
 */
using System;
using System.Linq;
using XLabs.Platform.Device;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public class GaugeClusterView : AbsoluteLayout
	{
		public const double GaugeWidth = 289;

		public const double GaugeHeight = 107;

		GaugeClusterViewModel viewModel;
		IDisplay display;

		public GaugeClusterView (GaugeClusterViewModel viewModel, IDisplay display, GaugeType type)
		{
			this.viewModel = viewModel;
			this.display = display;

			WidthRequest = GaugeWidth;
			HeightRequest = GaugeHeight;
			Padding = 0;

			if (type == GaugeType.Left) {
				CreateGridGaugesLeft ();
			} else {
				CreateGridGaugesRight ();
			}
		}

		void CreateGridGaugesLeft ()
		{
			var img = new Xamarin.Forms.Image {
				Source = ImageSource.FromResource ("DalleVik.Portable.Resources.GaugesLeftPanel.png")
			};
			Children.Add (img);
			AbsoluteLayout.SetLayoutFlags (img, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (img, new Rectangle (0,0,1,1));

			// For the GoldWingHonda2014 sku the battery gauge shifts 0.18 to the right at both
			// edges, spanning 0.23 to 0.58 instead of 0.05 to 0.4, so its width stays 0.35.
			double delta = AppConfig.AppSku == AppSku.GoldWingHonda2014 ? 0.18 : 0;
			AddChild (new GaugeView (viewModel.Compass, true, display),  0.25, 0.55, 0.65);
			AddChild (new GaugeView (viewModel.Battery, false, display), 0.05 + delta, 0.36, 0.4 + delta);
			AddChild (new GaugeView (viewModel.Fuel, false, display), 0.45, 0.36, 0.74);
			AddChild (new GaugeView (viewModel.AirIntakeTemp, false, display),  0.05,  0.76, 0.4);
			AddChild (new GaugeView (viewModel.EngineTemp, false, display),  0.45,  0.76, 0.81);
		}

		/// <summary>
		/// Takes horizontal edges and a vertical centre as fractions of the panel and converts them
		/// to pixels. Every gauge gets a fixed height of 0.6 centred on centerY. For example,
		/// centerY 0.55 gives a top of 0.25, which is 26.75 px, and a height of 64.2 px. Left 0.25
		/// and right 0.65 give x 72.25 px and a width of 115.6 px.
		/// </summary>
		void AddChild (View child, double left, double centerY, double right)
		{
			double height = .6;
			double top = centerY - height*.5;
			Children.Add (child);
			AbsoluteLayout.SetLayoutFlags (child, AbsoluteLayoutFlags.None);
			AbsoluteLayout.SetLayoutBounds (child, new Rectangle (left*GaugeWidth, top*GaugeHeight, (right-left)*GaugeWidth, height*GaugeHeight));
		}

		void CreateGridGaugesRight ()
		{
			// Aligns the right panel to the end of its parent.
			HorizontalOptions = LayoutOptions.End;

			var img = new Xamarin.Forms.Image {
				Source = ImageSource.FromResource ("DalleVik.Portable.Resources.GaugesRightPanel.png")
			};
			Children.Add (img);
			AbsoluteLayout.SetLayoutFlags (img, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (img, new Rectangle (0,0,1,1));


			// Shows a gear value of "N" in green and every other value in white.
			Func<string, Color> gearColor = value => value == "N" ? Color.FromHex("00FF00") : Color.White;

			AddChild (new GaugeView (viewModel.GpsSpeed, true, display), 0.30, 0.55, .90);
			AddChild (new GaugeView (viewModel.VehicleSpeed, false, display), 0.47, 0.36, .80);
			AddChild (new GaugeView (viewModel.Gear, false, display, gearColor), 0.22, 0.76, 0.38);
			AddChild (new GaugeView (viewModel.Rpm, false, display),  0.47,  0.76, .95);
		}

	}
}
