using System;

namespace DalleVik.Portable.PageModels
{
	public abstract partial class PageModelBase
	{
		public event EventHandler<PageBase.DisplayPopupRequestedEventArgs> DisplayPopupEvent;
		public event EventHandler<PageBase.DisplayOverlayEventArgs> DisplayOverlayEvent;
	}
}
