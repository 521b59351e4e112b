/*
 * Gives page models lazy loading by implementing ILazyInitializeAsync explicitly. It tracks a load
 * state and hands the actual loading to the abstract OnInitializeAsync that each subclass
 * supplies. Every real state change raises notifications under the interface-qualified names and
 * under the plain name "IsLoaded".
 */
using System.Threading.Tasks;
using DalleVik.Portable.Pages;

namespace DalleVik.Portable.PageModels
{
    public abstract class LazyLoadPageModelBase : PageModelBase, ILazyInitializeAsync
    {
        private LazyInitializeState lazyInitializeState;

        public LazyLoadPageModelBase()
        {
            (this as ILazyInitializeAsync).LazyInitializeState = LazyInitializeState.Uninitialized;
        }

        LazyInitializeState ILazyInitializeAsync.LazyInitializeState
        {
            get
            {
                return this.lazyInitializeState;
            }

            set
            {
                if (this.lazyInitializeState == value)
                {
                    return;
                }

                this.lazyInitializeState = value;

                // Interface-qualified names match bindings to the explicit members; the plain
                // "IsLoaded" name follows through OnLazyInitializeStateChanged.
                RaisePropertyChanged("DalleVik.Portable.ILazyInitializeAsync.IsLoaded");
                RaisePropertyChanged("DalleVik.Portable.ILazyInitializeAsync.LazyInitializeState");
                this.OnLazyInitializeStateChanged();
            }
        }

        bool ILazyInitializeAsync.IsLoaded
        {
            get
            {
                // Any state other than Uninitialized or Initializing counts as loaded.
                return lazyInitializeState != LazyInitializeState.Uninitialized
                    && lazyInitializeState != LazyInitializeState.Initializing;
            }
        }

        /// <summary>
        /// Defaults to 0; subclasses override it to report a different priority.
        /// </summary>
        public virtual int LoadPriority
        {
            get
            {
                return 0;
            }
        }

        Task<bool> ILazyInitializeAsync.InitializeAsync()
        {
            // Only forwards to the subclass; nothing here changes the state, which moves only
            // through the setter above.
            return this.OnInitializeAsync();
        }

        private void OnLazyInitializeStateChanged()
        {
            this.RaisePropertyChanged("IsLoaded");
        }

        protected abstract Task<bool> OnInitializeAsync();
    }
}
