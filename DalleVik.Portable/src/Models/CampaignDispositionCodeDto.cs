using Newtonsoft.Json;
using DalleVik.Portable.Converters;


namespace DalleVik.Portable.Models
{
    /// <summary>
    /// This is an enumeration of all notification campaign delivery outcomes.
    /// </summary>
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum CampaignDispositionCodeDto
    {
        /// <summary>
        /// Unknown is set to 7 so it stays clear of A to PC, which take 0 through 6 in order. The
        /// tolerant converter maps codes it does not know to this value.
        /// </summary>
        Unknown = 7,
        /// <summary>
        /// The message was accepted for delivery by the campaign.
        /// </summary>
        A = 0,

        /// <summary>
        /// The message was filtered out by a non user setting constraint.
        /// </summary>
        S,

        /// <summary>
        /// Messages are currently not accepted by the campaign.
        /// </summary>
        R,

        /// <summary>
        /// The message was filtered out by a user setting constraint.
        /// </summary>
        U,

        /// <summary>
        /// The message was refused due to notification audit errors.
        /// </summary>
        X,

        /// <summary>
        /// The message was not valid.
        /// </summary>
        E,

        /// <summary>
        /// The message was sent as a test message.
        /// </summary>
        PC,

        /// <summary>
        /// The campaign work was completed (VehicleNotification.GetIsServiceCompleted).
        /// </summary>
        C = 8
    }
}
