/*
 * Registered for every TextCell: a cell with null or empty text becomes a collapsed, childless,
 * zero-height view, which hides blank section headers.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportCell(typeof(Xamarin.Forms.TextCell), typeof(DalleVik.Droid.TableSectionHeaderRenderer))]

namespace DalleVik.Droid
{
	public class TableSectionHeaderRenderer : TextCellRenderer
	{
		protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, Android.Views.ViewGroup parent, Context context)
		{
			// A recycled view that was collapsed has lost its children, so it is not reused;
			// passing null lets the base build a new view.
			var view = base.GetCellCore(item, convertView != null && convertView.Visibility == ViewStates.Gone ? null : convertView, parent, context) as ViewGroup;
			if (String.IsNullOrEmpty((item as TextCell).Text))
			{
				view.Visibility = ViewStates.Gone;
				while (view.ChildCount > 0)
				{
					view.RemoveViewAt(0);
				}
				view.SetMinimumHeight(0);
				view.SetPadding(0, 0, 0, 0);
			}
			return view;
		}
	}
}
