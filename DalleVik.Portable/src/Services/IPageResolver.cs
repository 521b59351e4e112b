/*
 * Maps a page model type, given generically or as a runtime Type, to a Xamarin.Forms Page or an
 * Rg.Plugins.Popup PopupPage.
 */
using Rg.Plugins.Popup.Pages;
using DalleVik.Portable.PageModels;
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Services
{
    public interface IPageResolver
    {
        Page ResolveToPage<TPageModel>() where TPageModel : PageModelBase;
        Page ResolveToPage(Type pageModelType);
        PopupPage ResolveToPopupPage<TPageModel>() where TPageModel : PageModelBase;
    }
}
