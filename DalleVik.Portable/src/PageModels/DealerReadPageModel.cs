/*
 * Backs a read-only dealer page: it holds the dealer passed in at navigation, works out whether
 * the current user already lists that dealer as preferred, and lets the page toggle that choice.
 * OnNavigatedTo sets Dealer, loads the user and stores the same membership result in both the
 * original and the current flag. Until the page is left, toggling only changes IsPreferredDealer.
 * OnNavigatingFrom compares the two flags and, only if they differ, hands UpdateDealers to the
 * repository's Upsert so the user's list is edited there.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels
{
	public class DealerReadPageModel
		: PageModelBase, IEnableLogger
	{
		UserRepository userRepository;

	    const string Monday = "monday";
	    const string Tuesday = "tuesday";
	    const string Wednesday = "wednesday";
	    const string Thursday = "thursday";
	    const string Friday = "friday";
	    const string Saturday = "saturday";
	    const string Sunday = "sunday";

		CommandEx doneCommand;

	    Dealer dealer;
		public Dealer Dealer
	    {
            get { return dealer; }
	        set
	        {
	            if (dealer == value)
	                return;

	            dealer = value;
                // ProductLines is computed from Dealer on every read, so it has to be re-announced
                // whenever Dealer changes.
                RaisePropertyChanged("ProductLines");
                RaisePropertyChanged("Dealer");
	        }
        }

		bool isPreferredDealer;
		public bool IsPreferredDealer
		{
			get { return isPreferredDealer; }
			set
			{
				if (isPreferredDealer == value)
					return;

				isPreferredDealer = value;
				// Title is derived from this flag, so bound titles must be told to refresh.
				RaisePropertyChanged("Title");
				RaisePropertyChanged("IsPreferredDealer");
			}
		}

		/// <summary>
		/// Snapshot of the membership taken on arrival; it is compared with IsPreferredDealer on
		/// leaving to decide whether anything needs saving.
		/// </summary>
		bool isPreferredDealerOriginalValue;
		public bool IsPreferredDealerOriginalValue
		{
			get { return isPreferredDealerOriginalValue; }
			set
			{
				if (isPreferredDealerOriginalValue == value)
					return;

				isPreferredDealerOriginalValue = value;
				RaisePropertyChanged("IsPreferredDealerOriginalValue");
			}
		}

	    public string ProductLines
	    {
	        get { return GetProductLines(); }
	    }

        public string Title
        {
            get { return IsPreferredDealer ? "Preferred Dealer" : "Dealer"; }
        }

	    public DealerReadPageModel(UserRepository userRepository)
	    {
	        this.userRepository = userRepository;
	    }

		protected override async Task OnNavigatedTo(PageModelNavigationEventArgs args)
	    {
	        // A null parameter keeps the Dealer already held, so one must be set by then for the
	        // Id comparison below.
	        if (args.Parameter != null)
	        {
	            if (!(args.Parameter is Dealer))
	                throw new ArgumentException("Requires dealer.");
	            Dealer = (Dealer)args.Parameter;
	        }

	        var user = await userRepository.Get(false);
	        bool isPrefDealer = false;
	        // Matching is by Id, so a different Dealer instance for the same dealer still counts
	        // as preferred.
	        foreach (var d in user.PreferredDealers)
	        {
	            if (d.Id == Dealer.Id)
	            {
	                isPrefDealer = true;
	                break;
	            }
	        }
	        // Both flags get the same value, so every visit starts with no pending change.
	        IsPreferredDealerOriginalValue = isPrefDealer;
	        IsPreferredDealer = isPrefDealer;
	    }

		protected override async Task OnNavigatingFrom(PageModelNavigationMode navMode)
		{
		    // Toggling twice ends back at the original value, and in that case nothing is written.
		    if (IsPreferredDealerOriginalValue != IsPreferredDealer)
		    {
                await userRepository.Upsert(UpdateDealers);

                var user = await userRepository.Get(false);
                this.Log().Info(user.PreferredDealers.Count);
            }
        }

		public CommandEx DoneCommand
		{
			get
			{
				// Created once and cached; a null argument is treated as false, and the command
				// can always execute.
				return doneCommand ?? (doneCommand = new CommandEx(async args =>
				{
				    await GoBack(args != null ? (bool)args : false);
				}, _ => true, "DoneCommand"));
			}
		}

	    /// <summary>
	    /// For ["Boats", "Motors"] this gives "Offering: Boats, Motors". An empty list gives just
	    /// "Offering: ", because only a null list selects the fallback text.
	    /// </summary>
	    private string GetProductLines()
	    {
	        if (Dealer.ProductLines == null)
	            return "Offering: Visit website or call dealer for info";

	        string productLines = "Offering: ";
	        for (var i = 0; i < Dealer.ProductLines.Count; i++)
	        {
	            if (i < Dealer.ProductLines.Count - 1)
	            {
	                productLines += Dealer.ProductLines[i] + ", ";
	            }
	            else
	            {
	                productLines += Dealer.ProductLines[i];
	            }
	        }

	        return productLines;
	    }

        void UpdateDealers(User userToUpdate)
	    {
            // Adds the dealer when it is now preferred; otherwise it removes the first entry with
            // the same Id.
            if (IsPreferredDealer)
                userToUpdate.PreferredDealers.Add(Dealer);
	        else
	            userToUpdate.PreferredDealers.RemoveFirst(d => d.Id == Dealer.Id);
	    }
	}
}
