/*
 * Tracks prompt history and opt-out for feedback prompts.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class FeedbackPromptConfiguration
    {
        /// <summary>
        /// This mutable static is copied into each instance when it is created, so changing it
        /// affects only instances built afterwards.
        /// </summary>
        public static int DefaultFeedbackUsagePeriodMinutes = 20;

        public int PromptCount { get; set; }

        public DateTime? LastPromptDate { get; set; }

        public double LastPromptForegroundTimeSeconds { get; set; }

        public bool DoNotAskAgain { get; set; }

        public int FeedbackUsagePeriodMinutes { get; set; } = DefaultFeedbackUsagePeriodMinutes;
    }
}
