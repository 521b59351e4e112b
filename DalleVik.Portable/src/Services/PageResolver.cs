/*
 * Maps a page-model type to its page by naming convention and builds both through AppIoC, binding
 * the model as the page's BindingContext. All public methods resolve the model first and share the
 * private ResolveToPage(Type, PageModelBase), and ResolveToPopupPage also requires the built page
 * to be an Rg.Plugins PopupPage.
 */
using System;
using Rg.Plugins.Popup.Pages;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Services
{
    public class PageResolver : IPageResolver
    {
        private const string NameSpacePrefix = "DalleVik.Portable.Pages.";

        public Page ResolveToPage<TPageModel>() where TPageModel : PageModelBase
        {
            TPageModel model = AppIoC.Resolve<TPageModel>();
            return ResolveToPage(typeof(TPageModel), model);
        }

        public PopupPage ResolveToPopupPage<TPageModel>() where TPageModel : PageModelBase
        {
            TPageModel model = AppIoC.Resolve<TPageModel>();
            object result = ResolveToPage(typeof(TPageModel), model);

            var resultType = result.GetType();

            // Checks the runtime type of the built page, so a model whose matching page derives
            // only from Page is rejected here with ArgumentException.
            if (!typeof(PopupPage).IsAssignableFrom(resultType))
            {
                throw new ArgumentException($"{resultType.Name} must inherit from RG PopupPage.");
            }

            return result as PopupPage;
        }

        public Page ResolveToPage(Type pageModelType)
        {
            PageModelBase model = AppIoC.Resolve(pageModelType) as PageModelBase;
            return ResolveToPage(pageModelType, model);
        }

        private Type ResolveToPageType(Type pageModelType)
        {
            // Every occurrence of "Model" is removed, so LoginPageModel becomes LoginPage and is
            // looked up as DalleVik.Portable.Pages.LoginPage.
            string pageTypeName = pageModelType.Name.Replace("Model", string.Empty);
            return Type.GetType(NameSpacePrefix + pageTypeName);
        }

        private Page ResolveToPage(Type pageModelType, PageModelBase pageModel)
        {
            Type pageType = ResolveToPageType(pageModelType);

            if (!typeof(Page).IsAssignableFrom(pageType))
            {
                throw new ArgumentException($"{pageType.Name} must inherit from Page.");
            }

            try
            {
                // The override hands the already resolved model to a page constructor parameter
                // named pageModel, so the page and its BindingContext share one model instance.
                var page = (Page)AppIoC.Resolve(pageType, new TinyIoC.NamedParameterOverloads { { "pageModel", pageModel } });
                page.BindingContext = pageModel;
                return page;
            }
            catch (TinyIoC.TinyIoCResolutionException ex)
            {
                Exception innerEx = ex.InnerException;
                // A resolution failure caused two levels down by an InvalidOperationException
                // whose message mentions Xamarin.Forms.Init yields null. Any other resolution
                // failure is rethrown, and the catch below does not catch that rethrow.
                if (innerEx?.InnerException is InvalidOperationException)
                {
                    if (innerEx.InnerException.Message.Contains("Xamarin.Forms.Init"))
                    {
                        return null;
                    }
                }

                throw;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
