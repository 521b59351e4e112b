using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Splat;
using DalleVik.Portable.Models;
using System.Linq;
using Akavache;
using DalleVik.Portable.PageModels;
using Newtonsoft.Json;

namespace DalleVik.Portable.Sync
{
	/// <summary>
	/// Merges local and remote records of one model type by Guid, last-modified dates and
	/// soft-delete flags, then exposes the outcome as lists for subclasses to push to each side.
	/// </summary>
	public abstract class SynchronizerBase<T> : IEnableLogger where T:ModelBase
	{
		IEnumerable<T> localModels;
		IEnumerable<T> remoteModels;

		public SynchronizerBase ()
		{
			Initialize ();
		}

		public List<T> MergeResults
		{
			get;
			private set;
		}

		public List<T> LocalsToDelete
		{
			get;
			private set;
		}

		public List<T> LocalsToPersist
		{
			get;
			private set;
		}

		public List<T> RemotesToDelete
		{
			get;
			private set;
		}

		public List<T> RemotesToCreate
		{
			get;
			private set;
		}

		public List<T> RemotesToUpdate
		{
			get;
			private set;
		}

		/// <summary>
		/// Lists are reset before each run, so results from a previous call never carry over.
		/// Remote updates run before local ones when both are needed.
		/// </summary>
		public virtual async Task Synchronize ()
		{				
			Stopwatch sw = new Stopwatch ();
			sw.Start ();

			this.Initialize ();

			var theType = typeof(T).Name;

			this.Log ().Debug ("Beginning {0} sync with pull of local and remotes.", theType);

			this.localModels = await this.GetLocalModels().ConfigureAwait(false);;
			this.remoteModels = await this.GetRemoteModels().ConfigureAwait(false);

			this.Log().Debug ("Continuing {0} sync with merge evaluation.", theType);

			var pushAction = Merge ();

			switch (pushAction) {
			case PushAction.Remote:
				this.Log().Debug ("Finishing {0} sync with update of remotes. No locals to update.", theType);
				await UpdateRemoteModels().ConfigureAwait(false);
				break;
			case PushAction.Local:
				this.Log().Debug ("Finishing {0} sync with update of locals. No remotes to update.", theType);
				// Without ConfigureAwait(false) this await resumes on the captured context, unlike
				// the remote pushes.
				await UpdateLocalModels();				
				break;
			case PushAction.Both:
				this.Log().Debug ("Continuing {0} sync with update of remotes.", theType);
				await UpdateRemoteModels().ConfigureAwait(false);
				this.Log().Debug ("Finishing {0} sync with update of locals.", theType);
				await UpdateLocalModels();
				break;
			default:
				//no work is ncessary
				break;
			}

			sw.Stop ();				
			this.Log ().Debug ("Sync of {0} complete.  Elapsed: {1}", theType, sw.ElapsedMilliseconds);
		}

		/// <summary>
		/// Default sources and pushes complete at once with empty lists or no work; subclasses
		/// override them.
		/// </summary>
		protected virtual Task<IEnumerable<T>> GetLocalModels()
		{
			var tcs = new TaskCompletionSource<IEnumerable<T>>();
			tcs.SetResult(new List<T>());
			return tcs.Task;
		}

		protected virtual Task<IEnumerable<T>> GetRemoteModels()
		{
			var tcs = new TaskCompletionSource<IEnumerable<T>>();
			tcs.SetResult(new List<T>());
			return tcs.Task;
		}

		protected virtual Task UpdateRemoteModels()
		{
			var tcs = new TaskCompletionSource<bool>();
			tcs.SetResult(true);
			return tcs.Task;
		}

		protected virtual Task UpdateLocalModels()
		{
			var tcs = new TaskCompletionSource<bool>();
			tcs.SetResult(true);
			return tcs.Task;
		}
		
		/// <summary>
		/// Either side null or empty short-circuits: the non-empty side becomes the whole merge and
		/// is queued for creation or local persistence. Both empty falls through and returns Both
		/// with empty lists.
		/// </summary>
		PushAction Merge ()
		{

			//if local items are available and remote items are not, all locals are part of merge.
			//assume the same for local or both remote.
			if (localModels != null && localModels.Count () > 0) {
				if (remoteModels == null || remoteModels.Count () == 0) {

					MergeResults.AddRange (localModels);
					RemotesToCreate.AddRange (localModels);
					return PushAction.Remote;
				}
			}

			if (localModels == null || localModels.Count () == 0) {
				if (remoteModels != null && remoteModels.Count () > 0) {
					MergeResults.AddRange (remoteModels);
					LocalsToPersist.AddRange (remoteModels);
					return PushAction.Local;
				}
			}

			if (localModels == null && localModels.Count () == 0 && remoteModels == null && remoteModels.Count () == 0) {
				throw new ArgumentNullException ();
			}

			//iteration through local items
			foreach (var theLocalItem in localModels) 
			{

				this.Log().Debug("Evaluating local item for inclusion in merge: {0}", theLocalItem.ToString());

				if (theLocalItem == null || theLocalItem.Guid == Guid.Empty) {
					throw new InvalidOperationException ("Local model is null or is missing guid");
				}

				//below is vital.  Do not add remote soft deletes to merge, and eval them later!
				if (theLocalItem.IsSoftDeleted) {
					continue;
				}

				// SingleOrDefault throws if two remotes share a Guid, so remote Guids must be
				// unique.
				var theMatchingRemote = remoteModels.SingleOrDefault (m => m.Guid.Equals (theLocalItem.Guid));

				//remote -> local match not found
				if (theMatchingRemote == null) {
					MergeResults.Add (theLocalItem);                    
					RemotesToCreate.Add (theLocalItem);
					continue;
				} 

				//ensure sync compare is precise
				var localDate = (theLocalItem.LastModifiedDate ?? DateTime.MinValue).ToUniversalTime ();
				// Unlike the local date, the remote value itself is not converted to UTC; only the
				// MinValue fallback is.
				var remoteDate = theMatchingRemote.LastModifiedDate ?? DateTime.MinValue.ToUniversalTime ();
				var deletedDate = theMatchingRemote.DeletionDate;

				//remote -> local is there, but different	
				//when using time stamps, keep in mind sql uses ticks vs service json time
				//there will ALWAYS be reconciliation needed for both
				//when converting to universal time, up to possbily 3 miliseconds could be attributed to the time stamp				

				if ((localDate > remoteDate) || (deletedDate.HasValue && (deletedDate.HasValue && localDate -  TimeSpan.FromSeconds (60) > deletedDate.Value)))  {
					//updated local
					theLocalItem.LastModifiedDate = localDate;
					MergeResults.Add (theLocalItem);
					RemotesToUpdate.Add (theLocalItem);
				} else if (localDate < remoteDate && !deletedDate.HasValue) { //don't pull down remote if deleted locally flag is set
					//take the remote
					LocalsToPersist.Add (theMatchingRemote);
				}
			}

			//iterate through remote items
			foreach (var theRemoteItem in remoteModels) {

				if (theRemoteItem ==null || theRemoteItem.Guid == Guid.Empty) {
					throw new InvalidOperationException ("Remote model is null or is missing guid");
				}

				var theMatchingLocal = localModels.SingleOrDefault (m => m.Guid.Equals(theRemoteItem.Guid));
				var theLocalIsDeleted = theMatchingLocal == null ? false : theMatchingLocal.IsSoftDeleted;

				if (theMatchingLocal != null)
				{
					var localDelete = theMatchingLocal.DeletionDate ?? DateTime.MinValue;
					var remoteDate = theRemoteItem.LastModifiedDate ?? DateTime.MinValue;
					var localDeleteLag = localDelete.ToUniversalTime();
					// A remote last modified before the local deletion date is skipped when either
					// copy is soft-deleted; with no local deletion date the MinValue fallback
					// never skips.
					if (remoteDate < localDeleteLag)
					{
						//time lag exists because remote push happens post inital soft delete
						//this item is currently marked for deletion OR has already been deleted on server.
						if (theRemoteItem.IsSoftDeleted || theLocalIsDeleted) {
							continue;
							//the remote is going to be deleted.
						}
					}

				}

				//remote item is there, but missing local
				//don't persist remotes that exist and are flagged for deletion
				//issue - we shouldnt be getting deleted remotes???  concerning.
				var theMergeMatch = MergeResults.SingleOrDefault(m => 
				m.Guid.Equals (theRemoteItem.Guid));

				// A remote is added only when it has no local match or its Guid is not yet merged,
				// which keeps MergeResults free of duplicate Guids.
				if(theMatchingLocal == null || theMergeMatch == null)
				{
                    //concerning, will create race condition on deletes vs unflagged
                    //remotes that are leaking?
                    if (!theRemoteItem.IsSoftDeleted)
                    {
                        MergeResults.Add(theRemoteItem);
                        LocalsToPersist.Add(theRemoteItem);
                    }			
				}
			}

			var mergeDup = new List<T> (MergeResults);			

			//flag all remote records that are not present in the final, deduplicated merge results for deletion			
			RemotesToDelete = remoteModels.Where (
				                  r => 
				                  r.IsSoftDeleted == false 
				                  && mergeDup.Any(m => m.Guid == r.Guid) == false).ToList ();

			//flag all local records that are not present in the final, deduplicated merge results for deletion		
			LocalsToDelete = localModels.Where(l => l.IsSoftDeleted == false 
				&& mergeDup.Any(m => m.Guid == l.Guid) == false).ToList();

			this.Log().Debug("Merge results for {0}: There are {1} locals to delete, {2} to persist, {3} remotes to delete, {4} remotes to create, {5} remotes to update.  {6} total in merge set.", typeof(T).Name, LocalsToDelete.Count, LocalsToPersist.Count, RemotesToDelete.Count, RemotesToCreate.Count, RemotesToUpdate.Count, MergeResults.Count);

			return PushAction.Both;				
		}

		/// <summary>
		/// Called from the constructor and at the start of every sync so all lists are non-null
		/// before Merge.
		/// </summary>
		private void Initialize()
		{
			this.MergeResults = new List<T>();
			this.LocalsToDelete = new List<T> ();
			this.LocalsToPersist = new List<T> ();
			this.RemotesToDelete = new List<T> ();
			this.RemotesToCreate = new List<T> ();
			this.RemotesToUpdate = new List<T> ();
		}
	}
}
