/*
 * Holds a feedback popup type that is fixed at construction, plus an optional free-form title and
 * text that callers may set afterward.
 */
using System;

namespace DalleVik.Portable
{
    public class RidingConditionsFeedbackMessage
    {
        private RidingConditonsFeedbackPopupType feedbackType;
        private string freeformTitle;
        private string freeformText;

        public RidingConditionsFeedbackMessage(RidingConditonsFeedbackPopupType feedbackType)
        {
            this.feedbackType = feedbackType;
            
        }

        public RidingConditonsFeedbackPopupType FeedbackType
        {
            get
            {
                return feedbackType;
            }
        }

        /// <summary>
        /// Never returns null: a null or empty stored title reads back as string.Empty, so
        /// consumers can use the value without a null check.
        /// </summary>
        public string FreeformTitle 
        {
            get
            {
                if(String.IsNullOrEmpty(freeformTitle))
                {
                    return string.Empty;
                }
                return freeformTitle;
            }

            set
            {
                freeformTitle = value;
            } 
        }

        /// <summary>
        /// Follows the same rule as FreeformTitle: null or empty stored text reads back as
        /// string.Empty, while the setter stores whatever it is given, null included.
        /// </summary>
        public string FreeformText
        {
            get
            {
                if (String.IsNullOrEmpty(freeformText))
                {
                    return string.Empty;
                }
                return freeformText;
            }

            set
            {
                freeformText = value;
            } 
        }

    }
}
