/*
 * Lazily initializes this tabbed page by awaiting the initialization of its ActivityPage member.
 * Its load state and loaded flag are read and written through the shared LazyInitializeAsync
 * helpers.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Behaviors;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{

	public partial class CommunityTabbedPage : ILazyInitializeAsync
    {
        public CommunityTabbedPage ()
		{
			InitializeComponent ();
		}

        LazyInitializeState ILazyInitializeAsync.LazyInitializeState { get => this.GetLazyInitializeState(); set => LazyInitializeAsync.SetLazyInitializeState(this, value); }

        bool ILazyInitializeAsync.IsLoaded => this.GetIsLoaded();

        int ILazyInitializeAsync.LoadPriority => 0;

		public async Task<bool> InitializeAsync()
		{
            // Calls ActivityPage through the interface, throws away the bool it returns and
            // reports true once it completes.
            await ((ILazyInitializeAsync)ActivityPage).InitializeAsync();

			return true;
		}
    }
}
