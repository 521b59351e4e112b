/*
 * A cell that shows a horizontal, wrapping row of icons followed by a chevron, and runs a bindable
 * command when tapped. Setting ImageSource passes the new sequence to the WrapPanel's ItemsSource
 * through the property-changed callback. The panel's item template turns each item into an icon.
 * The static constructor creates both bindable properties before any instance exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using DalleVik.Portable.Controls;
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class ServicePerformedCell : InputCellBase
	{
		#region Private Variables

		/// <summary>
		/// Changes to this property replace the icon panel's items; its default is one empty
		/// collection created in the static constructor.
		/// </summary>
		private static BindableProperty imageSourceProperty;
		/// <summary> 
		/// Gets the image source property.
		/// </summary>
		/// <value>The image source property.</value>
		public static BindableProperty ImageSourceProperty
		{
			get { return imageSourceProperty; }
		}

		private static BindableProperty cellTappedCommandProperty;
		/// <summary>
		/// Gets the cell tapped command property.
		/// </summary>
		/// <value>The cell tapped command property.</value>
		public static BindableProperty CellTappedCommandProperty
		{
			get {
				return cellTappedCommandProperty;
			}
		}

		#endregion

		#region Public Variables

		/// <summary>
		/// Gets or sets the cell tapped command.
		/// </summary>
		/// <value>The cell tapped command.</value>
		public ICommand CellTappedCommand
		{
			get { return (ICommand)GetValue(CellTappedCommandProperty); }
			set
			{
				// Skips SetValue and the change notification when the same command instance is
				// assigned again.
				if(CellTappedCommand == value)
					return;

				SetValue(CellTappedCommandProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The ImageSource change callback dereferences this panel, so it is assigned in the
		/// constructor before any layout or binding uses it.
		/// </summary>
		WrapPanel iconPanel;
		protected WrapPanel IconPanel
		{
			get { return iconPanel; }
			set
			{
				if(iconPanel == value)
					return;
				iconPanel = value;
				OnPropertyChanged();
			}
		}


		#endregion

		public ServicePerformedCell(double dipWidth)
		: base(dipWidth)
		{
			// Binding path "." binds each IconCell's icon to the item itself, converted by
			// MaintenanceRecordTypeConverter.
			var itemTemplate = new DataTemplate(() => new IconCell
			{
				TextAlignment = IconCellTextAlignment.None
			});
			itemTemplate.SetBinding(IconCell.IconImageSourceProperty, new Binding(".", BindingMode.Default, new MaintenanceRecordTypeConverter()));
			var panel = new WrapPanel
			{
				ItemTemplate = itemTemplate,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0.0,
				Alignment = WrapPanelAlignment.LeftElipses
			};
			IconPanel = panel;
			var chevron = new ChevronImage(LayoutOptions.EndAndExpand);
			Tapped += FireCellTappedCommand;

			// The inner FillAndExpand stack takes the width the icons leave, pushing the chevron
			// to the end.
			InputContainer.Children.Add(new StackLayout
			{
				Children = {
					IconPanel,
					new StackLayout() {
						HorizontalOptions = LayoutOptions.FillAndExpand ,
						VerticalOptions = LayoutOptions.Center,
						Children = {
							chevron
						}
					}
				},
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
			});
		}

		private void FireCellTappedCommand(object sender, EventArgs e)
		{
			// Passes the cell itself as the parameter, does nothing when no command is set, and
			// does not call CanExecute.
			if(CellTappedCommand != null) CellTappedCommand.Execute(this);
		}

		#region ImageSourceProperty

		/// <summary>
		/// The value is passed through unchanged, including null, and the old value is not used.
		/// </summary>
		static void OnImageSourcePropertyChanged(BindableObject bindable, IEnumerable oldValue, IEnumerable newValue)
		{
			((ServicePerformedCell)bindable).IconPanel.ItemsSource = newValue;
		}

		#endregion

		static ServicePerformedCell()
		{
			cellTappedCommandProperty = BindableProperty.Create<ServicePerformedCell, ICommand>(p => p.CellTappedCommand, null);
			imageSourceProperty = BindableProperty.Create<ServicePerformedCell, IEnumerable>(p => p.IconPanel.ItemsSource, new System.Collections.ObjectModel.ObservableCollection<string>(), propertyChanged: OnImageSourcePropertyChanged); 
		}
	}
}
