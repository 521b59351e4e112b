/*
 * Builds a table row with a bold title, optional faded details beneath it, a right-aligned italic
 * detail text, an optional leading resource image and a tappable checkbox image at the far end.
 * The bindable properties push their values into the labels and the checkbox image through their
 * change callbacks. The plain CLR properties wrap GetValue/SetValue and return early on equal
 * values. Tapping the checkbox flips Checked, which swaps between the checked and unchecked
 * embedded images, and then hands the cell's BindingContext to the optional callback given to the
 * constructor.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable
{
	public class IconLabelLabelCheckCell : ViewCell
	{
		#region Bindable Properties
		/// <summary>
		/// Change callbacks run only when the stored value differs, so the initial string.Empty
		/// default leaves TitleLabel untouched until a binding or the Title setter supplies text.
		/// </summary>
		public static BindableProperty CellTitleProperty { get; } = BindableProperty.Create("Text",
			 typeof(string),
			 typeof(IconLabelLabelCheckCell),
			 string.Empty,
			 BindingMode.OneWay,
			 propertyChanged: (bindable, oldValue, newValue) => ((IconLabelLabelCheckCell)bindable).TitleLabel.Text = (string)newValue);


		public static BindableProperty CellDetailProperty { get; } = BindableProperty.Create("Text",
							  typeof(string),
							  typeof(IconLabelLabelCheckCell),
							  string.Empty,
							  BindingMode.OneWay,
							  propertyChanged: (bindable, oldValue, newValue) => ((IconLabelLabelCheckCell)bindable).DetailsLabel.Text = (string)newValue);

		public static BindableProperty StyleIdProperty { get; } = BindableProperty.Create("StyleId",
							  typeof(string),
							  typeof(IconLabelLabelCheckCell),
							  string.Empty,
							  BindingMode.OneWay,
							  propertyChanged: (bindable, oldValue, newValue) => ((IconLabelLabelCheckCell)bindable).TitleLabel.StyleId = (string)newValue);

		/// <summary>
		/// Any exception thrown while pushing the text into RightDetailsLabel is caught and logged
		/// at info level, so the label keeps its previous text instead of the binding failing.
		/// </summary>
		public static BindableProperty CellRightDetailsProperty { get; } = BindableProperty.Create("Text",
												typeof(string),
												typeof(IconLabelLabelCheckCell),
												string.Empty,
												BindingMode.OneWay,
												propertyChanged: (bindable, oldValue, newValue) =>
												{
													try
													{
														((IconLabelLabelCheckCell)bindable).RightDetailsLabel.Text = (string)newValue;
													}
													catch
													{
														Splat.LogHost.Default.Info("Error caught in cellRightDetailsProperty");
													}
												});

		/// <summary>
		/// Defaults to two-way binding, so a tap that flips Checked also writes the new state back
		/// to the bound source.
		/// </summary>
		public static BindableProperty CheckedProperty { get; } = BindableProperty.Create("Checked",
											typeof(bool),
											typeof(IconLabelLabelCheckCell),
											false,
											defaultBindingMode: BindingMode.TwoWay,
											propertyChanged: (bindable, oldValue, newValue) =>
											{
												var cell = (IconLabelLabelCheckCell)bindable;
												// Re-entering the Checked setter here finds the
												// value already stored and returns at its equality
												// check, so the image swap below is done by this
												// callback.
												cell.Checked = (bool)newValue;
												cell.checkBox.Source = ImageSource.FromResource((bool)newValue
													? "DalleVik.Portable.Resources.CheckedCheckbox.png"
													: "DalleVik.Portable.Resources.UncheckedCheckbox.png");
											});
		#endregion
		/// <summary>
		/// Starts unchecked, matching the false default of CheckedProperty.
		/// </summary>
		private Image checkBox = new Image
		{
			Source = ImageSource.FromResource($"DalleVik.Portable.Resources.UncheckedCheckbox.png")
		};
		/// <summary>
		/// The grid keeps the label instances created in the constructor. Replacing a label through
		/// these setters afterwards leaves the old one on screen, while the bindable callbacks
		/// write to the new one.
		/// </summary>
		public Label RightDetailsLabel
		{
			get => _rightDetailsLabel;
			set
			{
				if (Equals(_rightDetailsLabel, value))
				{
					return;
				}

				_rightDetailsLabel = value;
				OnPropertyChanged();
			}
		}
		public Label TitleLabel
		{
			get => _titleLabel;
			set
			{
				if (Equals(_titleLabel, value))
				{
					return;
				}

				_titleLabel = value;
				OnPropertyChanged();
			}
		}
		public Label DetailsLabel
		{
			get => _detailsLabel;
			set
			{
				if (Equals(_detailsLabel, value))
				{
					return;
				}

				_detailsLabel = value;
				OnPropertyChanged();
			}
		}

		public string Title
		{
			get => (string)GetValue(CellTitleProperty);
			set
			{
				if (string.Equals(Title, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(CellTitleProperty, value);
				OnPropertyChanged();
			}
		}

		public string Details
		{
			get => (string)GetValue(CellDetailProperty);
			set
			{
				if (string.Equals(Details, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(CellDetailProperty, value);
				OnPropertyChanged();
			}
		}
		public string RightDetails
		{
			get => (string)GetValue(CellRightDetailsProperty);
			set
			{
				if (string.Equals(RightDetails, value, StringComparison.Ordinal))
				{
					return;
				}

				SetValue(CellRightDetailsProperty, value);
				OnPropertyChanged();
			}
		}
		public bool Checked
		{
			get => (bool)GetValue(CheckedProperty);
			set
			{
				if (Checked == value)
				{
					return;
				}

				// SetValue fires the CheckedProperty callback, which already sets the image, so
				// the branch below assigns the same resource a second time.
				SetValue(CheckedProperty, value);
				if (value)
				{
					checkBox.Source = ImageSource.FromResource($"DalleVik.Portable.Resources.CheckedCheckbox.png");
				}
				else
				{
					checkBox.Source = ImageSource.FromResource($"DalleVik.Portable.Resources.UncheckedCheckbox.png");
				}
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Fixed at construction; it decides whether DetailsLabel is placed under the title at all.
		/// </summary>
		bool showDetails;

		Label _rightDetailsLabel;
		Label _titleLabel;
		Label _detailsLabel;
		protected Grid CellGrid
		{
			get => _cellGrid;
			set
			{
				if (Equals(_cellGrid, value))
				{
					return;
				}

				_cellGrid = value;
				OnPropertyChanged();
			}
		}
		Grid _cellGrid;

		public IconLabelLabelCheckCell(string imageLeftPath, bool showDetails, Action<object> checkChanged = null)
		{
			this.showDetails = showDetails;

			TitleLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.WordWrap,
				FontSize = FontHelper.Medium,
				FontFamily = CustomFontFamily.Bold
			};
			DetailsLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.WordWrap,
				FontSize = FontHelper.Small,
				FontFamily = CustomFontFamily.DefaultLabel,
				Opacity = 0.7
			};
			RightDetailsLabel = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.NoWrap,
				FontFamily = CustomFontFamily.ItalicBold,
				FontSize = FontHelper.Medium
			};

			CellGrid = new Grid
			{
				Padding = new Thickness(10, 10),
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition{Height = new GridLength(1, GridUnitType.Star)}
				}
			};

			// Column slots for the layout without a leading image: title in 0, right details in 1,
			// checkbox in 2.
			int titleLabelColumn = 0, rightDetailsColumn = 1, checkBoxColumn = 2;

			// With no image path, the title column takes the star width and the two trailing auto
			// columns size to their content.
			if (string.IsNullOrEmpty(imageLeftPath))
			{
				CellGrid.ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition{Width = GridLength.Auto},
					new ColumnDefinition{Width = GridLength.Auto}
				};
			}
			else
			{
				CellGrid.ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition{Width = GridLength.Auto},
					new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition{Width = GridLength.Auto},
					new ColumnDefinition{Width = GridLength.Auto}
				};

				// An image shifts every slot right by one, so the checkbox moves from column 2 to
				// 3. That leaves column 0 for the 24-unit-high icon.
				titleLabelColumn = 1;
				rightDetailsColumn = 2;
				checkBoxColumn = 3;
				var image = new Image
				{
					Source = ImageSource.FromResource(imageLeftPath),
					HeightRequest = 24,
					HorizontalOptions = LayoutOptions.Start,
					Aspect = Aspect.AspectFit
				};
				CellGrid.Children.Add(image, 0, 0);
			}

			var titleStackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Children =
							{
									TitleLabel
							}
			};
			// When details are hidden, Details can still be set, but its label is never added to
			// the layout.
			if (this.showDetails)
			{
				titleStackLayout.Children.Add(DetailsLabel);
			}
			CellGrid.Children.Add(titleStackLayout, titleLabelColumn, 0);
			CellGrid.Children.Add(RightDetailsLabel, rightDetailsColumn, 0);

			var tapped = new TapGestureRecognizer();
			tapped.NumberOfTapsRequired = 1;
			// Checked is flipped before the callback runs, so the callback sees the new state on
			// its bound item.
			tapped.Tapped += (s, e) =>
			{
				Checked = !Checked;
				checkChanged?.Invoke(BindingContext);
			};
			// Only the checkbox image carries the recognizer, so taps elsewhere in the row do not
			// toggle it.
			checkBox.GestureRecognizers.Add(tapped);
			CellGrid.Children.Add(checkBox, checkBoxColumn, 0);
			View = CellGrid;
		}
	}
}
