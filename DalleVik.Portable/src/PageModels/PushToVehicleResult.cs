/*
 * Gathers the outcome of each characteristic written during a push to a vehicle and reports it.
 * Each AddResponseMessage call appends either a success line with write and read timings or an
 * error line. The gathered text feeds an alert shown only when errors exist, a debug report shown
 * always, and an analytics event whose kind depends on whether any error was recorded.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
	public class PushToVehicleResult
	{
		/// <summary>
		/// Success and error lines accumulate here, separated by newlines.
		/// </summary>
		string itemsPushed = string.Empty;
		string errors = string.Empty;

		public void AddResponseMessage(MiniZeusSyncResult result, string characteristicName)
		{
			if (result.WasSuccess)
			{
				// For example, write time 12, read time 5 and name "Speed" give the line "Speed:
				// 12ms/5ms".
				var writeTime = result.WriteTimeInMs.ToString() + "ms/";
				var readTime = result.ReadTimeInMs.ToString() + "ms";
				var stringSeparator = System.Environment.NewLine;
				// The first success line gets no leading newline.
				if (string.IsNullOrWhiteSpace(this.itemsPushed))
				{
					stringSeparator = string.Empty;
				}
				this.itemsPushed = itemsPushed + stringSeparator + characteristicName + ": " + writeTime + readTime;
			}
			else
			{
				// Each error line starts with a newline, so every error sits on its own line below
				// the sync-errors heading.
				errors += System.Environment.NewLine + characteristicName + ": " + result.ErrorMessage;
			}
		}

		public async Task NotifyUserOfAnyErrors(IUserDialogs dialogService)
		{
			if (!string.IsNullOrWhiteSpace(errors))
			{
				// Layout is: pushed items, a blank line, the errors heading, then the error lines.
				string errorMessage = itemsPushed + System.Environment.NewLine + System.Environment.NewLine + StringResources.YouthTabSyncErrors + this.errors;
				await dialogService.AlertAsync(errorMessage, StringResources.YouthTabSyncFail, StringResources.OkButtonText);
			}
		}

		public async Task ShowDebugPushToVehicleReport(IUserDialogs dialogService)
		{
			// Shown whether or not any errors were recorded.
			string errorMessage = itemsPushed + System.Environment.NewLine + System.Environment.NewLine + StringResources.YouthTabSyncErrors + this.errors;
			await dialogService.AlertAsync(errorMessage, StringResources.PushToVehicleComplete, StringResources.OkButtonText);
		}

		public void ReportResultToLocalytics()
		{
			// The failure event carries the full error text; with no errors only a success event
			// is tagged.
			if (!string.IsNullOrWhiteSpace(errors))
			{
				var dictionary = new Dictionary<string, string>();
				dictionary.Add("Errors", errors);
				App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.FailedPushToVehicle, dictionary);
			}
			else
			{
				App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SuccessfulPush);
			}
		}
	}
}
