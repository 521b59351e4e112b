/*
 * An error code with descriptions and corrective actions keyed by locale, read back in the
 * device's language.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models
{
    public class VehicleErrorCode
    {
        public VehicleErrorCode()
        {
            DescriptionLocaleDictionary = new Dictionary<string, string>();
            CorrectiveActionLocaleDictionary = new Dictionary<string, string>();
        }

        private string code;
        /// <summary>
        /// Every assigned code is stored upper-cased, e.g. "ab12" becomes "AB12"; the value must
        /// not be null.
        /// </summary>
        public string Code { get { return code; } set { code = value.ToUpper(); } }

        public Dictionary<string, string> DescriptionLocaleDictionary { get; set; }
        public Dictionary<string, string> CorrectiveActionLocaleDictionary { get; set; }

        public string Description
        {
            get
            {
                // Takes the first key that starts with the device's two-letter language code, so
                // "en" matches both "en" and "en-US"; if several keys match, dictionary order
                // decides, and no match gives an empty string.
                var key = DescriptionLocaleDictionary.Keys.FirstOrDefault(key => key.StartsWith(AppConfig.DeviceCultureInfo.TwoLetterISOLanguageName));
                if (key != null)
                {
                    DescriptionLocaleDictionary.TryGetValue(key, out string description);
                    return description;
                }
                return string.Empty;
            }
        }

        public string CorrectiveAction
        {
            get
            {
                // Same lookup as Description, applied to the corrective action texts.
                var key = CorrectiveActionLocaleDictionary.Keys.FirstOrDefault(key => key.StartsWith(AppConfig.DeviceCultureInfo.TwoLetterISOLanguageName));
                if (key != null)
                {
                    CorrectiveActionLocaleDictionary.TryGetValue(key, out string correctiveAction);
                    return correctiveAction;
                }
                return string.Empty;
            }
        }
    }
}
