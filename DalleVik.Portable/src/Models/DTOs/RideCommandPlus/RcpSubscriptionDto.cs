/*
 * A vehicle subscription's plan, status, period dates and renewal flags as the server sends them,
 * and the list wrapper they arrive in. The dates are nullable, so missing ones stay null; the two
 * flags default to false.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models.DTOs.RideCommandPlus
{
    /// <summary>A vehicle's Ride Command+ subscription as the subscription server sends it.</summary>
    public class RcpSubscriptionDto
    {
        public string Identifier { get; set; }
        public string SubscriptionPlanDetailIdentifier { get; set; }
        public string SubscriptionStatus { get; set; }
        public string PlanName { get; set; }
        public DateTime? CurrentPeriodStartDate { get; set; }
        public DateTime? CurrentPeriodEndDate { get; set; }
        public DateTime? RenewalNotificationDate { get; set; }
        public bool AutoRenewalEnabled { get; set; }
        public bool IsTrialPeriod { get; set; }
    }

    public class RcpSubscriptionsDto
    {
        /// <summary>
        /// Has no initializer, so it is null when the response omits it.
        /// </summary>
        public List<RcpSubscriptionDto> Items { get; set; }
    }
}
