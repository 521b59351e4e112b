/*
 * Declares the server calls for riding condition report collection DTOs: report and abuse
 * submissions each return a bool, and reads take one box with a modified-after time, several box
 * and time pairs, or a single report by Guid. Every call accepts an optional cancellation token
 * source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public interface IRidingConditionsServiceClient
    {
        Task<bool> ReportCondition(RidingConditionReportCollectionDto report, CancellationTokenSource tokenSource = null);
        Task<bool> ReportAbuse(RidingConditionReportCollectionDto report, CancellationTokenSource tokenSource = null);
        Task<IEnumerable<RidingConditionReportCollectionDto>> GetConditions(Bounds box, DateTime modifiedAfter, CancellationTokenSource tokenSource = null);
        Task<IEnumerable<RidingConditionReportCollectionDto>> GetConditions(IEnumerable<Tuple<Bounds, DateTime>> boxes, CancellationTokenSource tokenSource = null);
        Task<RidingConditionReportCollectionDto> GetCondition(Guid conditionReportId, CancellationTokenSource tokenSource = null);
    }
}
