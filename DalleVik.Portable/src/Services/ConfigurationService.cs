/*
 * Keeps the single Configuration record in memory and in its repository, loading it on a
 * background thread when the service is built. Edits made directly on the live object arrive
 * through PropertyChanged and are queued by property name in pendingUpserts. A debouncer then
 * calls OnConfigChangesSettled, which writes the whole batch in one Upsert. ApplyChanges and the
 * reset methods detach the handler while they edit, so their changes go straight through the
 * repository instead of the queue. lockInitialize keeps loading, resets and batch writes from
 * overlapping. Until the first load finishes, the configuration is null and most operations do
 * nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;
using Xamarin.Essentials;

namespace DalleVik.Portable.Services
{
	public class ConfigurationService : IConfigurationService, IEnableLogger
	{
		private readonly ISingletonRepository<Configuration> configurationRepository;
		private readonly IThreadInvocationHelper threadHelper;

		/// <summary>
		/// Null until EnsureInitialized has loaded the record, and replaced by a new instance after
		/// ResetAllConfiguration.
		/// </summary>
		public Configuration CurrentConfiguration { get { return configuration; } }

		/// <summary>
		/// Every holder releases it only when WaitAsync reported success, tracked in isLocked.
		/// </summary>
		private readonly SafeMutex lockInitialize = new SafeMutex();

		/// <summary>
		/// Reads and writes one named property of the configuration instance it was created with,
		/// using reflection. A later reload replaces that instance, so an older wrapper keeps
		/// pointing at the old object.
		/// </summary>
		class Persisted<T> : IPersisted<T>
		{
			readonly Configuration subject;
			readonly PropertyInfo property;

			public Persisted(string propertyName, Configuration subject)
			{
				this.subject = subject;
				// An unknown property name leaves property null, and any later access to Value
				// then fails.
				property = typeof(Configuration).GetProperty(propertyName);
			}

			public T Value
			{
				get { return (T)property.GetValue(subject); }
				set { property.SetValue(subject, value); }
			}
		}

		public ConfigurationService(ISingletonRepository<Configuration> configurationRepository, IThreadInvocationHelper threadHelper)
		{
			this.configurationRepository = configurationRepository;
			this.threadHelper = threadHelper;

			// Initialize asynchonously
			this.threadHelper.InvokeOnBackgroundThread(() => EnsureInitialized(true));

			// Wire up the debounced upsert invocations.
			debounceUpserts = new Debouncer<bool>(dumb => this.OnConfigChangesSettled(), 500, this.threadHelper);
		}

		/// <summary>
		/// Holds only the latest value per property name, so two changes to one property before a
		/// batch write store one entry.
		/// </summary>
		readonly ConcurrentDictionary<string, object> pendingUpserts = new ConcurrentDictionary<string, object>();
		private readonly Debouncer<bool> debounceUpserts;

		/// <summary>
		/// Returns a null result, not a wrapper, while the configuration has not loaded.
		/// </summary>
		public Task<IPersisted<T>> GetPersistedProperty<T>(string propertyName)
		{
			IPersisted<T> result = null;

			if (configuration != null)
			{
				result = new Persisted<T>(propertyName, configuration);
			}

			return Task.FromResult(result);
		}

		public event EventHandler<Configuration> OnCurrentConfigurationChanged;

		Configuration configuration;

		public async Task ApplyChanges(Action<Configuration> changes)
		{
			if (configuration == null)
				return;

			// The handler is detached while the edit runs, so these changes are not also queued as
			// pending upserts; the upsert applies them to the stored configuration too and writes
			// it. The handler is attached again afterwards, and the task ends when the write does.
			if (configuration is INotifyPropertyChanged present)
				present.PropertyChanged -= HandleConfigurationChanged;

			// The delegate runs twice, once on the live object and once on the stored copy, so it
			// must give the same result both times.
			var upsert = configurationRepository.Upsert(stored => {
				changes(this.configuration);
				changes(stored);
			});

			if (configuration is INotifyPropertyChanged surely)
				surely.PropertyChanged += HandleConfigurationChanged;

			await upsert;
		}

		/// <summary>
		/// Under the lock, the stored record is reset, then reloaded as a new instance, and the
		/// handler is moved onto it. Errors are logged, not thrown, and
		/// OnCurrentConfigurationChanged is not raised here.
		/// </summary>
		public async Task ResetAllConfiguration()
		{
			bool isLocked = false;
			try
			{
				isLocked = await lockInitialize.WaitAsync().ConfigureAwait(false);

				if (configuration is INotifyPropertyChanged present)
					present.PropertyChanged -= HandleConfigurationChanged;

				await configurationRepository.Upsert(config => {
					config.Reset();
				});

				configuration = await configurationRepository.Get(false).ConfigureAwait(false);

				if (configuration is INotifyPropertyChanged surely)
					surely.PropertyChanged += HandleConfigurationChanged;
			}
			catch (Exception ex)
			{
				this.Log().Error(ex);
			}
			finally
			{
				if(isLocked)
					lockInitialize.Release();
			}
		}

		/// <summary>
		/// Only keys already in the dictionary are set to DateTime.MinValue. Missing keys are not
		/// added. The lock is held for the whole ApplyChanges write.
		/// </summary>
		public async Task ResetLastSynchronizedIndividualDates(IEnumerable<string> syncKeys)
		{
			bool isLocked = false;
			try
			{
				isLocked = await lockInitialize.WaitAsync().ConfigureAwait(false);

				await this.ApplyChanges(config => {
					if (config.LastSynchronizedIndividual != null)
					{
						// For safety reset the keys of interest.
						// it's possible that LastSynchronizedIndividual could container other stuff we're not interested in.
						foreach (var key in syncKeys)
						{
							if (config.LastSynchronizedIndividual.ContainsKey(key))
								config.LastSynchronizedIndividual[key] = DateTime.MinValue;
						}
					}
				});
			}
			catch (Exception ex)
			{
				this.Log().Error(ex);
			}
			finally
			{
				if (isLocked)
					lockInitialize.Release();
			}
		}

		/// <summary>
		/// Waits for the first load without forcing a reload, then resets every key present.
		/// </summary>
		public async Task ResetLastSynchronizedIndividualDates()
		{
			await EnsureInitialized(false);
			if (configuration == null)
				return;
			// The keys are copied so the loop in the overload does not enumerate the dictionary it
			// writes to.
			List<string> keys = configuration.LastSynchronizedIndividual.Keys.ToList();
			await ResetLastSynchronizedIndividualDates(keys);
		}

		/// <summary>
		/// The unlocked check lets callers skip the lock once loaded. true, as the constructor
		/// passes, forces a reload anyway. The handler is detached from the old instance before it
		/// is replaced, and the event fires after every load. Failures are logged.
		/// </summary>
		async Task EnsureInitialized(bool overrideValue)
		{
			if (configuration != null && !overrideValue)
				return;

			bool isLocked = false;
			try
			{
				isLocked = await lockInitialize.WaitAsync().ConfigureAwait(false);

				if (configuration is INotifyPropertyChanged present)
					present.PropertyChanged -= HandleConfigurationChanged;

				configuration = await configurationRepository.Get(false).ConfigureAwait(false);
				if (configuration == null)
				{
					// First start on this device: its configuration is made with the device's own Guid.
					await configurationRepository.Upsert(c => c.DeviceGuid = Guid.NewGuid()).ConfigureAwait(false);
					configuration = await configurationRepository.Get(false).ConfigureAwait(false);
				}
				this.OnCurrentConfigurationChanged?.Invoke(this, configuration);

				if (configuration is INotifyPropertyChanged surely)
					surely.PropertyChanged += HandleConfigurationChanged;
			}
			catch (Exception ex)
			{
				this.Log().Error(ex);
			}
			finally
			{
				if (isLocked)
					lockInitialize.Release();
			}
		}

		/// <summary>
		/// Has no catch, so a failed write propagates to the debouncer. Values taken from the queue
		/// before the failure are lost.
		/// </summary>
		async Task OnConfigChangesSettled()
		{
			if (pendingUpserts.Count <= 0)
				return;

			// If anyone is still working on their database initialization, let them finish.
			bool isLocked = false;
			try
			{
				isLocked = await lockInitialize.WaitAsync().ConfigureAwait(false);
				await configurationRepository.Upsert(cfg =>
				{
					ApplyPendingUpserts(cfg);
				});
			}
			finally
			{
				if (isLocked)
					lockInitialize.Release();
			}
		}

		private void ApplyPendingUpserts(Configuration config)
		{
			if (pendingUpserts.Count <= 0)
				return;

			// Keys are copied first. A change that arrives during the loop is written now if its
			// key was in the copy, or left for the next batch if it was not.
			foreach (var propertyName in pendingUpserts.Keys.ToList())
			{
				PropertyInfo fieldInfo = typeof(Configuration).GetProperty(propertyName);
				if (pendingUpserts.TryRemove(propertyName, out var value))
				{
					fieldInfo.SetValue(config, value);
				}
				else
				{
					this.Log().Warn($"Failed retrieving configuration value for the '{propertyName}' property.  No upsert performed.");
				}
			}
		}

		private void HandleConfigurationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Bookkeeping fields inherited from ModelBase are not queued, so they never start a
			// batch write on their own.
			if (e.PropertyName == nameof(ModelBase.LastModifiedDate) ||
				e.PropertyName == nameof(ModelBase.DeletionDate) ||
				e.PropertyName == nameof(ModelBase.IsSoftDeleted))
			{
				return;
			}

			// Lots of little upserts slow things down; batch them up.
			var configValue = sender.GetType().GetProperty(e.PropertyName).GetValue(configuration);
			if (pendingUpserts.TryGetValue(e.PropertyName, out var existingValue))
			{
				// TryUpdate succeeds only if the entry still holds existingValue. If another
				// thread changed it in between, that newer value stays.
				pendingUpserts.TryUpdate(e.PropertyName, configValue, existingValue);
			}
			else
			{
				pendingUpserts.TryAdd(e.PropertyName, configValue);
			}

			// Each queued change invokes the debouncer again.
			debounceUpserts.Invoke(false);
		}
	}
}
