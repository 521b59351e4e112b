/*
 * Holds a tab's title, icon, style id and page model type as settable properties.
 */
using System;

namespace DalleVik.Portable.PageModels
{
	public class TabItem
	{
		public string Title { get; set;}
		public string Icon { get; set; }
		public Type PageModelType { get; set; }
		public string StyleId { get; set; }
	}
}
