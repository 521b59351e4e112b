/*
 * Extends the tiled model service for riding condition reports with settings in minutes, meters
 * and hours, a popup event, report and abuse submission, queries by bounding box, and a time
 * window selection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.TiledModels;

namespace DalleVik.Portable
{
    public interface IRidingConditionsService : ITiledModelService<RidingConditionReport>
    {
        event EventHandler ShowRidingConditionsPopupEvent;
        double StationaryTimeInMinutes { get; set; }
        double StationaryDistanceInMeters { get; set; }
        double DistanceIntervalForPromptInMeters { get; set; }
        double MinimumVisibleZoom { get; set; }
        double ReportLifespanInHours { get; set; }
        bool AutoPrompt { get; set; }
        bool CanReportCondition { get; }

        /// <summary>
        /// Sends a riding condition report to the server
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        Task ReportCondition(RidingConditionReport report);
        Task ReportAbuse(RidingConditionReport report);
        Task<IEnumerable<RidingConditionReport>> GetConditions(Bounds boundingBox);
        /// <summary>
        /// The hrs argument is a double, so fractional hours are accepted.
        /// </summary>
        Task SetSelectedTimeWindow(double hrs);
    }
}
