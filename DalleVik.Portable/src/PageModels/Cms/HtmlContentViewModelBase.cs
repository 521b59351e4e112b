/*
 * Value is read-only and is recomputed from the subclass's GetValue on every read.
 */
namespace DalleVik.Portable.PageModels.Cms
{
    public abstract class HtmlContentViewModelBase : Base.BindableViewModelBase, IHtmlContentViewModel
    {
        protected abstract string GetValue();

        public string Value => GetValue();
    }
}
