/*
 * Layers positioned background images beneath one foreground view inside an absolute layout that
 * replaces the page's content. Background plates live in an inner layout added first, so the
 * foreground is drawn above them. Page size and padding changes re-run sizing, which places every
 * plate and insets the foreground by the padding. A plate's own size change repositions only that
 * plate. The hidden Width and Height report the area inside the padding.
 */
using System.Collections.Generic;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable {
	public class ContentPageBase : ContentPage, IEnableLogger {

		private readonly AbsoluteLayout wrapper;
		private readonly AbsoluteLayout background;

		private Thickness padding = 0;

		private View foreground;
		private BackgroundPlate[] backgroundPlates;

		public ContentPageBase()
		{
			wrapper = new AbsoluteLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			background = new AbsoluteLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			// Added before any foreground, so the background stays beneath children added later.
			wrapper.Children.Add(background);
			backgroundPlates = new BackgroundPlate[0];

			base.Content = wrapper;

			this.SizeChanged += (sender, e) => {
				UpdateSizing();
			};
		}

		public BackgroundPlate[] BackgroundPlates
		{
			get
			{
				return backgroundPlates;
			}
			set
			{
				backgroundPlates = value;
				OnPropertyChanged("BackgroundPlates");

				// Update the layout.
				background.Children.Clear();
				// Plates are laid out here only when their size changes or the page resizes, not
				// at assignment.
				foreach (var plate in backgroundPlates)
				{
					background.Children.Add(plate);
					plate.SizeChanged += (sender, e) => {
						UpdateBackgroundPlate((BackgroundPlate)sender);
					};
				}
			}

		}
    
		public new View Content
		{
			get
			{
				return foreground;
			}
			set
			{
				// Reassigning the same view is a no-op, so it is not removed and re-added.
				if (foreground == value)
					return;
				if (foreground != null)
					wrapper.Children.Remove(foreground);
        
				foreground = value;
				OnPropertyChanged("Content");
				// Bounds are set before the view joins the wrapper, so it is first laid out at its
				// padded position.
				UpdateSizing();
        
				wrapper.Children.Add(foreground);
			}
		}

		public Thickness Padding
		{
			get { return padding; }
			set
			{
				if (padding == value)
					return;
				padding = value;
				OnPropertyChanged("Width");
				OnPropertyChanged("Height");
				OnPropertyChanged("Padding");
				UpdateSizing();
			}
		}

		public new double Width
		{
			get
			{
				// Example: a 320-wide page with padding 10 on each side reports Width 300.
				return base.Width - this.Padding.HorizontalThickness;
			}
		}
		public new double Height
		{
			get
			{
				return base.Height - this.Padding.VerticalThickness;
			}
		}

		private void UpdateSizing()
		{
			// Skips until a foreground exists and the padded area is at least one unit, as before
			// the first layout.
			if (foreground == null || Width < 1 || Height < 1)
				return;
      
			UpdateBackgroundPlates();

			AbsoluteLayout.SetLayoutBounds(foreground, new Rectangle(
				x: padding.Left,
				y: padding.Top,
				width: Width,
				height: Height ));

			AbsoluteLayout.SetLayoutFlags(foreground, AbsoluteLayoutFlags.None);
		}

		private void UpdateBackgroundPlate(BackgroundPlate plate)
		{
			// Uses the unpadded page size, so plates cover the whole page regardless of padding.
			var pageWidth = base.Width;
			var pageHeight = base.Height;

			if (pageWidth < 1 || pageHeight < 1)
				return;

			var plateWidth = plate.ImageWidth;
			var plateHeight = plate.ImageHeight;

			if (plateWidth < 1 || plateHeight < 1)
				return;

			var plateScale = 1.0;

			// Example: FitHorizontally with a 320-wide page and a 160-wide image gives scale 2;
			// any other fit keeps the image at its own size.
			switch (plate.Fit)
			{
				case BackgroundPlateFit.FitHorizontally:
					plateScale = pageWidth / plateWidth;
					break;
				case BackgroundPlateFit.FitVertically:
					plateScale = pageHeight / plateHeight;
					break;
				default:
					break;
			}

			var pageAnchorX = pageWidth * plate.Anchor.X;
			var pageAnchorY = pageHeight * plate.Anchor.Y;

			var plateAnchorX = plateWidth * plate.Anchor.X;
			var plateAnchorY = plateHeight * plate.Anchor.Y;

			// Puts the image's anchor point on the same fractional point of the page; anchor (0.5,
			// 0.5), page 320, image 160 at scale 1 gives x 160 - 80 = 80, centring it.
			var plateX = pageAnchorX - (plateAnchorX * plateScale);
			var plateY = pageAnchorY - (plateAnchorY * plateScale);

			var plateBounds = new Rectangle(
				x: plateX,
				y: plateY,
				width: plateWidth * plateScale,
				height: plateHeight * plateScale );

			AbsoluteLayout.SetLayoutBounds(plate, plateBounds);
			AbsoluteLayout.SetLayoutFlags(plate, AbsoluteLayoutFlags.None);
		}

		private void UpdateBackgroundPlates()
		{
			foreach (var plate in backgroundPlates)
			{
				UpdateBackgroundPlate(plate);
			}
		}

		/// <summary>
		/// Overridable hook that does nothing here.
		/// </summary>
		public virtual void OnPagePopped()
		{
			// Base implementation does nothing
		}
	}
}
