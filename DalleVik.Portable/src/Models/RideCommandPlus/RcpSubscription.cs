/*
 * Holds a subscription's identifiers, status, plan name, period and renewal-notice dates, and its
 * auto-renewal and trial flags. They are either set one by one after the empty constructor or
 * taken from an RcpSubscriptionDto.
 */
using DalleVik.Portable.Models.DTOs.RideCommandPlus;
using System;

namespace DalleVik.Portable.Models.RideCommandPlus
{
	public class RcpSubscription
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

		public RcpSubscription()
		{

		}
		/// <summary>
		/// Assigns each of the nine properties from the same-named dto property; a null dto throws
		/// a NullReferenceException at the first read.
		/// </summary>
		public RcpSubscription(RcpSubscriptionDto subscriptionDto)
		{
			Identifier = subscriptionDto.Identifier;
			SubscriptionPlanDetailIdentifier = subscriptionDto.SubscriptionPlanDetailIdentifier;
			SubscriptionStatus = subscriptionDto.SubscriptionStatus;
			PlanName = subscriptionDto.PlanName;
			CurrentPeriodStartDate = subscriptionDto.CurrentPeriodStartDate;
			CurrentPeriodEndDate = subscriptionDto.CurrentPeriodEndDate;
			RenewalNotificationDate = subscriptionDto.RenewalNotificationDate;
			AutoRenewalEnabled = subscriptionDto.AutoRenewalEnabled;
			IsTrialPeriod = subscriptionDto.IsTrialPeriod;
		}
	}
}
