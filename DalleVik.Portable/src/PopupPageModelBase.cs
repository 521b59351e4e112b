/*
 * ClosePopup raises ClosePopupEvent with this as sender; the empty default handler lets the event
 * fire without subscribers.
 */
using System;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    public class PopupPageModelBase : PageModelBase
    {
        public void ClosePopup()
        {
            ClosePopupEvent(this, null);
        }

        public event EventHandler ClosePopupEvent = (sender, args) => { };
    }
}
