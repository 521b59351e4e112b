/*
 * Abstract base for repositories that keep a SQLite index table beside their models, so a map can
 * load only what lies inside given bounds. Subclasses turn a model into an index row, query rows
 * by bounds, and load the model behind a row. GetInView chains the last two under the base class's
 * safeMutex. The first SQLite error there triggers CreateIndexTable, which rebuilds the table from
 * the models returned by GetAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Storage
{
	public abstract class GeoIndexedLocalRepository<TModel, TModelIndex> : Repository<TModel> where TModel : ModelBase
	{
		public abstract TModelIndex ConvertToModelIndex(TModel model);
		public abstract  IList<TModelIndex> GetIndecies(Bounds bounds);
		public abstract Task<TModel> GetModelFromIndex(TModelIndex index);

		public GeoIndexedLocalRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<TModel> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
		{

		}

		/// <summary>
		/// A count of 0 allows one rebuild and a count of 1 logs a single error; from 2 on, only
		/// warnings are logged.
		/// </summary>
		private int errorCount = 0;
		public virtual async Task<IEnumerable<TModel>> GetInView(Bounds visibleBounds)
		{
			var isLocked = false;
			try
			{
				// isLocked stays false if the wait fails, so finally never releases a slot it did
				// not take.
				isLocked = await safeMutex.WaitAsync();
				IList<TModelIndex> indecies = this.GetIndecies(visibleBounds);
				var models = new List<TModel>();

				foreach (var index in indecies)
				{
					var model = await this.GetModelFromIndex(index);
					// Rows whose model can't be loaded are dropped, so the result may be shorter
					// than the index list.
					if (model != null)
					{
						models.Add(model);
					}
				}
				return models;
			}
			catch (Akavache.Sqlite3.Internal.SQLiteException sqlException)
			{
				if (this.errorCount == 0)
				{
					this.errorCount++;
					var count = await this.CreateIndexTable();
					this.Log().Warn(sqlException, $"Incorrectly generated the {nameof(TModel)} index table. Count = {count}");
				}
				else if (this.errorCount == 1)
				{
					this.errorCount++;
					this.Log().Error(sqlException, $"Missing the {nameof(TModel)} index table");
				}
				else
				{
					this.Log().Warn(sqlException, $"Missing the {nameof(TModel)} index table");
				}
			}
			catch (Exception e)
			{
				this.Log().Error(e, $"General execption caught in {nameof(GetInView)} for {nameof(TModel)}");
			}
			finally
			{
				if (isLocked)
				{
					safeMutex.Release();
				}
			}

			// This is reached only after an exception was caught, so callers get an empty list
			// instead of an error.
			return new List<TModel>();
		}

		private async Task<int> CreateIndexTable()
		{
			try {
				// Create the index.
				var models = await this.GetAll(false);
				var modelsTableMapping = this.RawConnection.CreateTable<TModelIndex>();

				foreach (var model in models) {
					var index = this.ConvertToModelIndex(model);
					// InsertOrReplace overwrites rows already in the table instead of adding
					// duplicates.
					this.RawConnection.InsertOrReplace(index);
				}

				// Returns the number of models indexed, or -1 below if the rebuild failed;
				// GetInView only logs this value.
				return models.Count();
			}
			catch (Akavache.Sqlite3.Internal.SQLiteException sqlException) {
				this.Log().Error(sqlException, $"There was a problem creating table: {nameof(TModelIndex)}");
			}
			catch (Exception exception) {
				this.Log().Error(exception, $"Exception while creating table: {nameof(TModelIndex)}");
			}

			return -1;
		}
	}
}
