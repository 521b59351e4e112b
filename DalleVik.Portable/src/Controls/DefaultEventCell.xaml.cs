/*
 * A compiled-XAML list cell for events with two cell-level properties: a plain favorite-button
 * flag that raises change notification, and a two-way bindable parent context.
 */
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Models;
using DalleVik.Portable.I18n;
using System;
using DalleVik.Portable.Converters;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultEventCell : ViewCell
	{
		/// <summary>
		/// Defaults to true, so the favorite button is shown unless turned off.
		/// </summary>
		private bool _showFavoriteButton = true;

		public bool ShowFavoriteButton
		{
			get => _showFavoriteButton;
			set
			{
				// Raises no notification when the value is unchanged.
				if (_showFavoriteButton == value)
					return;

				_showFavoriteButton = value;

				OnPropertyChanged(nameof(ShowFavoriteButton));
			}
		}


		public static readonly BindableProperty ParentContextProperty =
			BindableProperty.Create(propertyName: nameof(ParentContext),
									returnType: typeof(object),
									declaringType: typeof(DefaultEventCell),
									defaultBindingMode: BindingMode.TwoWay,
									propertyChanged: (bindable, oldValue, newValue) => {

										// Re-assigning through the setter cannot loop, because the
										// value is already stored and the equality check there
										// returns early; null values skip this step.
										if (newValue != oldValue && newValue != null)
											(bindable as DefaultEventCell).ParentContext = newValue;
									});


		public object ParentContext
		{
			get => GetValue(ParentContextProperty);
			set 
			{
				if (object.Equals(ParentContext, value))
					return;

				SetValue(ParentContextProperty, value);
				OnPropertyChanged(nameof(ParentContext));
			}
		}
		

		public DefaultEventCell ()
		{
			InitializeComponent ();
		}
    }
}
