/*
 * Declares the popup and overlay events and builds the message shown when content is rejected.
 */
using System;

namespace DalleVik.Portable.PageModels
{
	public abstract partial class PageModelBase
	{
		public event EventHandler<PageBase.DisplayPopupRequestedEventArgs> DisplayPopupEvent;
		public event EventHandler<PageBase.DisplayOverlayEventArgs> DisplayOverlayEvent;

		/// <summary>
		/// A ContainsLink reason picks the link message and any other reason picks the profanity
		/// one; the filter type fills the format placeholder.
		/// </summary>
		protected string GenerateObjectionableContentMessage(Models.ContentFilterType contentFilterType, Models.ContentRejectedReasonType reason) =>
			string.Format(reason == Models.ContentRejectedReasonType.ContainsLink ? StringResources.ObjectionableContentLinkMessage : StringResources.ObjectionableContentProfanityMessage, contentFilterType);
	}
}
