/*
 * Shows one maintenance record as a list row, with its date on the left and, on the right, a row
 * of icons for its record types followed by a chevron. The cell's BindingContext is expected to be
 * a MaintenanceRecord: the label binds to its Date and the wrap panel binds to its RecordTypes.
 * The constructor builds the wrap panel first, then nests the label, wrap panel and chevron in
 * horizontal stacks. Setting WrapPanelAlignment later moves the right-hand stack to the start or
 * the end of the row.
 */
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
	public class MaintenanceRecordTypesCell : ViewCell
	{
		/// <summary>
		/// Binds to the record's Date and is the only child of labelStack.
		/// </summary>
		private Label label;
		private StackLayout labelStack;
		
		public MaintenanceRecordTypesCell()
		{
			InitWrapPanel();
			// InitWrapPanel must run before this point, because wrapPanelStack below adds
			// this.wrapPanel as a child and would otherwise get null.
			label = new Label {
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = CustomFontFamily.RegularBold,
				LineBreakMode = LineBreakMode.NoWrap,
				YAlign = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			// The format string renders the date as the full month name, the day without a leading
			// zero and a four-digit year.
			label.SetBinding<MaintenanceRecord>(Label.TextProperty, vm => vm.Date, BindingMode.Default, null, @"{0:MMMM d, yyyy}");
			this.labelStack = new StackLayout
			{ 
				Padding = new Thickness (15, 0, 0, 0), 
				Orientation = StackOrientation.Horizontal,
				VerticalOptions=LayoutOptions.Center,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				MinimumWidthRequest = double.PositiveInfinity,
				Children = {
					this.label   
				}
			};
			var chevron = new ChevronImage (LayoutOptions.Start);
			var chevronStack = new StackLayout 
			{ 
				Children = { 
					chevron 
				}, 
				HorizontalOptions=LayoutOptions.End,
				VerticalOptions=LayoutOptions.Center
			};
			this.wrapPanelStack = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				VerticalOptions=LayoutOptions.Center,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				Children = {
					this.wrapPanel,
					chevronStack
				}
			};
			// Reads the WrapPanelAlignment field, which still holds its default value here, so the
			// initial placement follows that default until the property is set.
			if (WrapPanel.IsLeftAligned (this.WrapPanelAlignment)) {
				this.wrapPanelStack.HorizontalOptions = LayoutOptions.StartAndExpand;
			} else {
				this.wrapPanelStack.HorizontalOptions = LayoutOptions.EndAndExpand;
			}
			
			this.View = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				VerticalOptions=LayoutOptions.Center,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				Children = {
					this.labelStack,
					this.wrapPanelStack
				}
			};
		}
		
		private Style labelStyle;
		/// <summary>
		/// Only stores the style and raises a change notification; the label built in the
		/// constructor does not read this property.
		/// </summary>
		public Style LabelStyle {
			get {
				return this.labelStyle;
			}
			set {
				if (this.labelStyle == value) {
					return;
				}
				this.labelStyle = value;
				this.OnPropertyChanged ("LabelStyle");
			}
		}
		
		private WrapPanel wrapPanel;
		private WrapPanelAlignment wrapPanelAlignment;
		private StackLayout wrapPanelStack;
		
		/// <summary>
		/// Changing the value re-places wrapPanelStack. A left alignment makes it StartAndExpand;
		/// any other alignment makes it EndAndExpand. Setting the same value again does nothing, so
		/// no notification is raised.
		/// </summary>
		public WrapPanelAlignment WrapPanelAlignment {
			get {
				return this.wrapPanelAlignment;
			}
			set {
				if (this.wrapPanelAlignment == value) {
					return;
				}
				this.wrapPanelAlignment = value;
				this.OnPropertyChanged ("WrapPanelAlignment");
				if (WrapPanel.IsLeftAligned (this.wrapPanelAlignment)) {
					this.wrapPanelStack.HorizontalOptions = LayoutOptions.StartAndExpand;
				} else {
					this.wrapPanelStack.HorizontalOptions = LayoutOptions.EndAndExpand;
				}
			}
		}
		private void InitWrapPanel()
		{
			// Every item in the wrap panel is an IconCell with no padding and no text alignment,
			// so only its icon takes up space.
			var templateSelector = new DataTemplate (() => {
				return new IconCell
				{
				    Padding = 0.0,
				    TextAlignment = IconCellTextAlignment.None,
				};
			});
			// The "." path binds to the item itself, which is one record type, and the converter
			// turns that value into the icon's image source.
			templateSelector.SetBinding (IconCell.IconImageSourceProperty, 
				new Binding(".", BindingMode.Default, new MaintenanceRecordTypeConverter()));
			this.wrapPanel = new WrapPanel 
			{ 
				Padding = 0.0,
				VerticalOptions = LayoutOptions.Center, 
				Orientation = StackOrientation.Horizontal,
				Alignment = DalleVik.Portable.WrapPanelAlignment.RightElipses,
				ItemTemplate = templateSelector
			};
			// Takes its items from the record's RecordTypes, so each type in the record gets one
			// icon.
			this.wrapPanel.SetBinding<MaintenanceRecord> (WrapPanel.ItemsSourceProperty, vm => vm.RecordTypes);
		}
	}
}
