/*
 * A horizontal pager that stacks every item of a bound list of ContentViews in one grid cell and
 * shifts each sideways by its index times itemSize, so only the current page sits at offset zero.
 * Setting ItemSource clears the pages, keeps CurrentItem within the new list and calls
 * UpdateLayout, which builds the content once per list and afterwards animates the offsets. Swipes
 * and the optional arrow buttons step CurrentItem and call UpdateLayout again, and the optional
 * dots follow CurrentItem. The CurrentItem and ItemSource setters raise change notices for the two
 * visibility properties that the arrow buttons bind to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class GalleryView : Controls.SwipeView, IMessenger
	{
		Color colorSelect;
		Color colorUnselect;
		Grid gridContent;
		/// <summary>
		/// Horizontal distance, in layout units, between the offsets of consecutive pages.
		/// </summary>
		double itemSize;
		bool showArrows;
		bool showPageIndicatorDots;
		StackLayout stackPageIndicatorDots;
		/// <summary>
		/// When the new value is null, the old pages and CurrentItem stay as they are.
		/// </summary>
		public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create<GalleryView, IList>(w => 
			w.ItemSource, default(IList), propertyChanged: (bindable, oldvalue, newvalue) => 
		{
			if (newvalue != null)
			{
				GalleryView galleryView = (GalleryView) bindable;
				// A new list drops the pages built from the old one, and the current page is kept
				// within the new list.
				galleryView.gridContent.Children.Clear();
				// E.g. CurrentItem 4 with a new 3-item list becomes Math.Min(4, 2) = 2; an empty
				// list gives Math.Max(0, -1) = 0.
				galleryView.CurrentItem = Math.Min(galleryView.CurrentItem, Math.Max(0, ((IList) newvalue).Count - 1));
				galleryView.UpdateLayout();
			}
		});

		public GalleryView(double itemSize, bool showPageIndicatorDots, bool showArrows)
		{
			this.itemSize = itemSize;

			colorSelect = ColorPalette.White;
			// For this one app SKU the selected dot uses the primary app colour instead of white.
			if (AppConfig.AppSku == AppSku.AlbeTia)
			{
				colorSelect = ColorPalette.PrimaryAppColor;
			}
			
			colorUnselect = ColorPalette.Black;

			CurrentItem = 0;
			this.showArrows = showArrows;
			this.showPageIndicatorDots = showPageIndicatorDots;
			gridContent = new Grid
			{
				Padding = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions = {
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
				},
				ColumnDefinitions = {
					new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
				}
			};
		}
		
		public int CurrentItem
		{
            get { return _CurrentItem; }
            set
            {
                // Assigning the current index again raises no notices.
                if (_CurrentItem != value)
                {
                    _CurrentItem = value;
                    OnPropertyChanged("ButtonNextIsVisible");
                    OnPropertyChanged("ButtonPreviousIsVisible");
                    OnPropertyChanged("CurrentItem");
                }
            }
		}
		private int _CurrentItem;

		public bool ButtonNextIsVisible
		{
			get
			{
				// Hidden on the last page, e.g. at index 2 of a 3-item list; always hidden without
				// a list.
				return ItemSource == null ? false : CurrentItem != ItemSource.Count - 1;
			}
		}
		
		public bool ButtonPreviousIsVisible
		{
			get
			{
				return ItemSource == null ? false : CurrentItem != 0;
			}
		}

		public IList ItemSource
		{
            get { return (IList)GetValue(ItemSourceProperty); }
            set
            {
                // SetValue runs the propertyChanged callback of ItemSourceProperty, which rebuilds
                // the pages before these notices are raised.
                if (ItemSource != value)
                {
                    SetValue(ItemSourceProperty, value);
                    OnPropertyChanged("ButtonNextIsVisible");
                    OnPropertyChanged("ButtonPreviousIsVisible");
                    OnPropertyChanged("ItemSource");
                }
            }
		}

		/// <summary>
		///     Handle swipe left
		/// </summary>
		public override void OnSwipeLeft()
		{
			ShowNextItem();
		}

		/// <summary>
		///     Handle swipe right
		/// </summary>
		public override void OnSwipeRight()
		{
			ShowPreviousItem();
		}

		StackLayout CreatePageIndicatorDots()
		{
			StackLayout folderButtons = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(0, 0, 0, 15),
				Spacing = 6
			};

			int dotSize = 8;

			// Called only from CreateContent after its null check, so ItemSource is set here; one
			// dot is built for each item.
			for (int i = 0; i < ItemSource.Count; i++)
			{
				Button dot = new Button
				{
					BorderRadius = Convert.ToInt32(dotSize/2),
					HeightRequest = dotSize,
					WidthRequest = dotSize,
				};
				
				UnselectDot(dot);

				if (CurrentItem == i)
				{
					SelectDot(dot);
				}

				folderButtons.Children.Add(dot);
			}

			return folderButtons;
		}

		void ShowNextItem()
		{
			// At or past the last index the value is only clamped and no layout runs; otherwise
			// the index steps forward and the pages animate.
			if (CurrentItem >= ItemSource.Count - 1)
			{
				CurrentItem = ItemSource.Count - 1;
			}
			else
			{
				CurrentItem++;
				UpdateLayout();
			}
		}

		void ShowPreviousItem()
		{
			if (CurrentItem <= 0)
			{
				CurrentItem = 0;
			}
			else
			{
				CurrentItem--;
				UpdateLayout();
			}
		}

		void SelectDot(Button dot)
		{
			dot.BackgroundColor = colorSelect;
		}

		void UnselectDot(Button dot)
		{
			dot.BackgroundColor = colorUnselect;
		}

		void UpdateDots()
		{
			if (stackPageIndicatorDots == null)
			{
				return;
			}
			// Every child is a dot Button from CreatePageIndicatorDots, one per item, so index
			// CurrentItem picks the dot of the current page.
			var dots = stackPageIndicatorDots.Children.Cast<Button>().ToList();
			foreach (Button button in dots)
			{
				UnselectDot(button);
			}
			SelectDot(dots[CurrentItem]);
		}

		void CreateContent()
		{
			Grid gridSwipe = new Grid
			{
				Padding = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions = {
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
				},
				ColumnDefinitions = {
					new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
				}
			};

			// Without a list the gridSwipe built above is dropped and Content is left unchanged.
			if (ItemSource == null)
			{
				return;
			}

			// Clears stale pages when their count differs from the list; when called through
			// UpdateLayout, gridContent is already empty here.
			if (ItemSource.Count != gridContent.Children.Count && gridContent.Children.Count > 0)
			{
				gridContent.Children.Clear();
			}

			// Example: with itemSize 300 and CurrentItem 2, tappedPosition is 600, so page 0 sits
			// at -600, page 2 at 0 and page 3 at 300.
			double tappedPosition = CurrentItem*itemSize;

			int position = 0;

			foreach (var view in ItemSource)
			{
				// A null item stops the build here, before gridContent is placed and before
				// Content is set.
				if (view == null)
				{
					return;
				}

				var contentView = (ContentView) view;

				contentView.TranslationX = position*itemSize - tappedPosition;
				// Every page shares cell (0, 0); only TranslationX separates them.
				gridContent.Children.Add(contentView, 0, 0);

				position++;
			}

			// Dots and arrows go into the same cell after gridContent, so they are drawn above the
			// pages.
			gridSwipe.Children.Add(gridContent, 0, 0);

			if (showPageIndicatorDots)
			{
				stackPageIndicatorDots = CreatePageIndicatorDots();
				gridSwipe.Children.Add(stackPageIndicatorDots, 0, 0);
			}

			if (showArrows)
			{
				Button imageButtonNext = new Button();
				imageButtonNext.HorizontalOptions = LayoutOptions.End;
				imageButtonNext.VerticalOptions = LayoutOptions.Center;
				imageButtonNext.Image = "WelcomeWalkthroughArrow.png";
				imageButtonNext.BackgroundColor = ColorPalette.Transparent;
				imageButtonNext.Command = new CommandEx(() =>
				{
					ShowNextItem();
				});
				// With this view as context, IsVisible follows ButtonNextIsVisible through the
				// notices raised by the CurrentItem setter.
				imageButtonNext.BindingContext = this;
				imageButtonNext.SetBinding<GalleryView>(IsVisibleProperty, vm => vm.ButtonNextIsVisible);

				Button imageButtonPrevious = new Button();
				imageButtonPrevious.HorizontalOptions = LayoutOptions.Start;
				imageButtonPrevious.VerticalOptions = LayoutOptions.Center;
				// The previous arrow reuses the next-arrow image, turned by 180 degrees.
				imageButtonPrevious.Rotation = 180;
				imageButtonPrevious.Image = "WelcomeWalkthroughArrow.png";
				imageButtonPrevious.BackgroundColor = ColorPalette.Transparent;
				imageButtonPrevious.Command = new CommandEx(() =>
				{
					ShowPreviousItem();
				});
				imageButtonPrevious.BindingContext = this;
				imageButtonPrevious.SetBinding<GalleryView>(IsVisibleProperty, vm => vm.ButtonPreviousIsVisible);

				gridSwipe.Children.Add(imageButtonNext, 0, 0);
				gridSwipe.Children.Add(imageButtonPrevious, 0, 0);
			}

			Content = gridSwipe;
		}

		void UpdateContent()
		{
			double tappedPosition = CurrentItem * itemSize;

			int position = 0;

			// Pages move to the same offsets that CreateContent computes, animated over 333 ms
			// with a sine ease; TranslateTo is not awaited, so this returns before the animations
			// end.
			List<View> list = gridContent.Children.ToList();

			foreach (var view in list)
			{
				view.TranslateTo(position * itemSize - tappedPosition, 0, 333, Easing.SinInOut);

				position++;
			}
		}

		void UpdateLayout()
		{
			if (ItemSource == null)
			{
				return;
			}
			
			// Content is built while gridContent is empty, that is for each new list; later calls
			// only animate the pages and recolour the dots.
			if (gridContent.Children.Count == 0)
			{
				CreateContent();				
			}

			UpdateContent();

			UpdateDots();
		}
	}

	/// <summary>
	/// Carries a device orientation; IsLandscape is derived as the negation of IsPortrait, so the
	/// two are always opposite.
	/// </summary>
	public class OrientationChangeMessage
	{
		public OrientationChangeMessage(bool isPortrait)
		{
			this.IsPortrait = isPortrait;
		}

		public bool IsLandscape
		{
			get { return !this.IsPortrait; }
		}

		public bool IsPortrait { get; private set; }
	}
}
