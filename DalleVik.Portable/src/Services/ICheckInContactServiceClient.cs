/*
 * Declares the network client for check-in contacts: list them, create, update and delete one,
 * each call with an optional CancellationTokenSource.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface ICheckInContactServiceClient
    {
        /// <summary>
        /// receivedAfter is optional; getDeleted defaults to true, so leaving it out asks for
        /// deleted contacts too.
        /// </summary>
        Task<IEnumerable<CheckInContact>> Get(DateTime? receivedAfter = null, bool getDeleted = true, CancellationTokenSource tokenSource = null);
        Task<CheckInContactResult> Post(CheckInContact contact, CancellationTokenSource tokenSource = null);
        Task<CheckInContactResult> Put(CheckInContact contact, CancellationTokenSource tokenSource = null);
        Task Delete(CheckInContact contact, CancellationTokenSource tokenSource = null);
    }
}
