/*
 * Lays out a table cell as a one-row grid. A right-aligned title label sits in the left column and
 * an empty stack layout in the right column, where subclasses add their input control through
 * InputContainer. The constructor builds all three views before any subclass constructor body
 * runs, so subclasses can use them at once. CellTitleProperty lets a binding set the title text.
 */
using System;

using Xamarin.Forms;




namespace DalleVik.Portable
{
	public abstract class InputCellBase : ViewCell
	{
		/// <summary>
		/// These star weights divide the width by their ratio: 28 + 72 = 100, so in a 200-unit wide
		/// grid the title column gets 56 and the input column 144.
		/// </summary>
		const int TwentyEightPercentGridLength = 28;
		const int SeventyTwoPercentGridLength = 72;

		public static BindableProperty CellTitleProperty {
			get { return cellTitleProperty; }
		}

		/// <summary>
		/// Reads and writes the label text directly; an ordinally equal value returns early so no
		/// PropertyChanged is raised.
		/// </summary>
		public string Title {
			get { return TitleLabel.Text; }
			set {
				if (string.Equals (Title, value, StringComparison.Ordinal)) {
					return;
				}

				TitleLabel.Text = value;
				OnPropertyChanged ("Title");
			}
		}

		Grid grid;
		protected Grid Grid {
			get { return grid; }
			set {
				if (grid == value) {
					return;
				}

				grid = value;
				OnPropertyChanged ("Grid");
			}
		}

		Label titleLabel;
		protected Label TitleLabel {
			get { return titleLabel; }
			set {
				if (titleLabel == value) {
					return;
				}

				titleLabel = value;
				// Title is read from this label, so replacing the label changes Title too.
				OnPropertyChanged ("Title");
				OnPropertyChanged ("TitleLabel");
			}
		}

		StackLayout inputContainer;
		protected StackLayout InputContainer {
			get { return inputContainer; }
			set {
				if (inputContainer == value) {
					return;
				}

				inputContainer = value;
				OnPropertyChanged ("InputContainer");
			}
		}

		protected InputCellBase (double dipWidth)
		{			
			TitleLabel = new Label () {
				FontSize = Device.GetNamedSize (NamedSize.Micro, typeof(Label)),
				FontFamily = CustomFontFamily.RegularMedium,
				TextColor = ColorPalette.PrimaryAppColor,
				LineBreakMode = LineBreakMode.WordWrap,
				XAlign = TextAlignment.End,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			var firstColumnWidth = new GridLength (TwentyEightPercentGridLength, GridUnitType.Star);
			var secondColumnWidth = new GridLength (SeventyTwoPercentGridLength, GridUnitType.Star);

			Grid = new Grid () {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (0, 0, 5, 0),
				RowDefinitions = { 
					new RowDefinition () {  
						Height = new GridLength ( 44)
					}
				},
				ColumnDefinitions = {
					new ColumnDefinition () { Width = firstColumnWidth },
					new ColumnDefinition () { Width = secondColumnWidth }
				}
			};

			Grid.Children.Add(TitleLabel,0,0);

			var inputBox = new StackLayout (){
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand};
			
			// Assigned before it is placed in the grid, so subclasses reach the same layout
			// through InputContainer.
			InputContainer = inputBox;

			Grid.Children.Add (InputContainer, 1, 0);
			
			View = Grid;
		}

		/// <summary>
		/// One-way: a new bound value is pushed into the label text, while setting Title does not
		/// write back into this property.
		/// </summary>
		static BindableProperty cellTitleProperty = BindableProperty.Create<InputCellBase, string> (
			sender => sender.TitleLabel.Text,
			defaultValue: string.Empty,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: (bindable, oldValue, newValue) => ((InputCellBase)bindable).TitleLabel.Text = newValue);
	}
}
