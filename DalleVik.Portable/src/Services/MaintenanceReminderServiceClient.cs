/*
 * Talks to the maintenance-reminder endpoint over HTTP and exposes it as a synchronizable source.
 * GetMaintenanceReminders fetches the list, optionally only records received after a time, and
 * includes deleted ones by default; DeleteMaintenanceReminder sends a delete carrying the
 * reminder's deletion date. The ISynchronizableSource members map onto these two calls, and
 * storing does nothing, so this source only supplies and deletes reminders.
 */
#pragma warning disable 1591
namespace DalleVik.Portable.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;

    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Synchronizer2;

    public class MaintenanceReminderServiceClient : ServiceClientBase, IMaintenanceReminderServiceClient, ISynchronizableSource<MaintenanceReminder>
    {
        public SyncType SyncType => SyncType.CVC;
        private string controllerName = "/maintenance-reminder";

        public MaintenanceReminderServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        public async Task<List<MaintenanceReminder>> GetMaintenanceReminders(DateTime? receivedAfter = null, bool includeDeleted = true)
        {
            var queryString = CreateQueryString(receivedAfter, includeDeleted);
            using (var response = await this.MakeGetRequest(controllerName, queryString: queryString))
            {
                // A non-success status throws before the body is read; a success with no content
                // yields an empty list rather than null.
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
	                return await response.DeserializeResponse<List<MaintenanceReminder>>();
                }
                else
                {
                    return new List<MaintenanceReminder>();
                }
            }
        }

        public async Task DeleteMaintenanceReminder(MaintenanceReminder reminder)
        {
            if (reminder == null)
            {
                throw new ArgumentNullException();
            }

            // The request carries the deletion date, so a reminder not yet marked deleted is
            // rejected before any request is made.
            if (!reminder.DeletionDate.HasValue)
            {
                throw new InvalidOperationException("Attempting delete without deletion date.");
            }

            // The date is sent in round-trip "O" format and URI-escaped, since characters such as
            // '+' and ':' in the offset would otherwise break the query.
            var response = await this.MakeDeleteRequest($"{this.controllerName}/{reminder.Id}?deletionDate={Uri.EscapeDataString(reminder.DeletionDate.Value.ToString("O"))}");
            try
            {
                // Gone or NotFound counts as already deleted and returns normally.
                if (response.StatusCode == HttpStatusCode.Gone
                    || response.StatusCode == HttpStatusCode.NotFound)
                {
                    return;
                }

                response.EnsureSuccessStatusCode();
            }
            finally
            {
                response?.Dispose();
            }
        }

        #region ISynchronizableSource

        /// <inheritdoc />
        public async Task<MaintenanceReminder> GetModel(Guid id, bool summaryDataOnly = false)
        {
            // Fetches the full list, deleted ones included, and filters by Guid on the client;
            // summaryDataOnly is ignored here as in GetModels.
            var results = await this.GetMaintenanceReminders();
            return results?.Where(x => x.Guid == id).FirstOrDefault();
        }

        /// <inheritdoc />
        public async Task<IEnumerable<MaintenanceReminder>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            return await this.GetMaintenanceReminders(receivedAfter);
        }

        /// <inheritdoc />
        public async Task StoreModel(MaintenanceReminder model)
        {
            // No-op. We don't create reminders in the app.
            await Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task DeleteModel(MaintenanceReminder model)
        {
            await this.DeleteMaintenanceReminder(model);
        }
        #endregion
    }
}
