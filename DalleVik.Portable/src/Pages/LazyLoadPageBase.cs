/*
 * Base for pages whose visible content is built later from a DataTemplate rather than in the
 * constructor. XAML child content goes into LazyContentTemplate, and the lazy state and loaded
 * flag are read and written through LazyInitializeAsync's static accessors for this page.
 * InitializeAsync builds the content only once a binding context exists, and later template
 * changes rebuild the content only after the page is loaded.
 */
using System.Threading.Tasks;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// Makes child elements written inside the page in XAML set LazyContentTemplate instead of
    /// Content.
    /// </summary>
    [ContentProperty(nameof(LazyLoadPageBase.LazyContentTemplate))]
    public abstract class LazyLoadPageBase : PageBase, ILazyInitializeAsync
    {
        LazyInitializeState ILazyInitializeAsync.LazyInitializeState { get => LazyInitializeAsync.GetLazyInitializeState(this); set => LazyInitializeAsync.SetLazyInitializeState(this, value); }
        bool ILazyInitializeAsync.IsLoaded => LazyInitializeAsync.GetIsLoaded(this);
        /// <summary>
        /// Subclasses override this to change their priority; the base value is zero.
        /// </summary>
        public virtual int LoadPriority => 0;

        public static readonly BindableProperty LazyContentTemplateProperty =
            BindableProperty.CreateAttached(
                nameof(LazyContentTemplate),
                typeof(DataTemplate),
                typeof(LazyLoadPageBase),
                null,
                BindingMode.TwoWay,
                propertyChanged: (bindable, _, __) => ((LazyLoadPageBase)bindable).OnLazyContentTemplateChanged());

        public DataTemplate LazyContentTemplate
        {
            get => (DataTemplate)GetValue(LazyContentTemplateProperty);
            set
            {
                // Skips the set, the rebuild and the notification when the same template is
                // assigned again.
                if(Equals(LazyContentTemplate, value))
                {
                    return;
                }

                SetValue(LazyContentTemplateProperty, value);
                OnLazyContentTemplateChanged();
                OnPropertyChanged();
            }
        }

        protected LazyLoadPageBase(PageModelBase pageModel) : base(pageModel)
        {
            ((ILazyInitializeAsync)this).LazyInitializeState = LazyInitializeState.Uninitialized;
        }

        protected LazyLoadPageBase()
        {
            ((ILazyInitializeAsync)this).LazyInitializeState = LazyInitializeState.Uninitialized;
        }

        /// <summary>
        /// Returns false without building anything while BindingContext is null; otherwise creates
        /// the content, hands it the page's binding context and shows it, returning true.
        /// </summary>
        async Task<bool> ILazyInitializeAsync.InitializeAsync()
        {
            if(BindingContext != null)
            {
                var content = await CreateLazyContentAsync();
                content.BindingContext = BindingContext;
                Content = content;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridable hook; the default builds the view synchronously from the template and wraps
        /// it in a completed task.
        /// </summary>
        protected virtual Task<View> CreateLazyContentAsync()
        {
            return Task.FromResult((View)LazyContentTemplate.CreateContent());
        }

        void OnLazyContentTemplateChanged()
        {
            // Before loading, nothing is built here, since InitializeAsync will create the content
            // from the current template.
            if(LazyInitializeAsync.GetIsLoaded(this))
            {
                Content = (View)LazyContentTemplate.CreateContent();
            }
        }
    }
}
