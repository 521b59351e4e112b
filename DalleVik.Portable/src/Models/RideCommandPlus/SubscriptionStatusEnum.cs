namespace DalleVik.Portable.Models.RideCommandPlus
{
    /// <summary>
    /// Subscription status.
    /// </summary>
    public enum SubscriptionStatusEnum
    {
        /// <summary>
        /// Subscription created.
        /// </summary>
        CREATED,
        /// <summary>
        /// Subscription is pending, payment is being processed
        /// </summary>
        PENDING,
        /// <summary>
        /// Subscription is active
        /// </summary>
        ACTIVE,
        /// <summary>
        /// Subscription is canceled
        /// </summary>
        CANCELED,
        /// <summary>
        /// Subscription is expired
        /// </summary>
        EXPIRED,
        /// <summary>
        /// Members are numbered from CREATED = 0 in declaration order, so ERROR is 5 and
        /// TRANSFERRED is 7. Add new members only at the end to keep existing numbers.
        /// </summary>
        ERROR,
        PAYMENT_ERROR,
        TRANSFERRED
    }
}
